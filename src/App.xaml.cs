/*
 * On application exit, creates a new DataService and calls SaveData, ignoring any exception so
 * that shutdown still completes.
 */
using BribeRo.Services;

namespace BribeRo
{
    public partial class App : System.Windows.Application
    {
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            try
            {
                var dataService = new DataService();
                dataService.SaveData();
            }
            catch { }
            base.OnExit(e);
        }
    }
}
