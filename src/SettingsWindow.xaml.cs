/*
 * Edits application settings. The constructor loads the current AppSettings from the given
 * DataService into the controls. Save copies every control back into that object, stores it
 * through UpdateSettings and closes with DialogResult true. Cancel closes with false and stores
 * nothing, although the slider labels update while the sliders are dragged.
 */
namespace BribeRo
{
    using System.Windows;
    using System.Windows.Controls;
    using BribeRo.Services;
    using BribeRo.Models;

    public partial class SettingsWindow : Window
    {
        private readonly DataService _dataService;
        private AppSettings _settings;
        public bool SettingsChanged { get; private set; } = false;

        public SettingsWindow(DataService dataService)
        {
            InitializeComponent();
            _dataService = dataService;
            _settings = _dataService.GetSettings();
            LoadIntoUi();
        }

        private void LoadIntoUi()
        {
            // Combo index 1 means Light and every other theme shows as index 0; Save maps index 0
            // back to Dark.
            ThemeCombo.SelectedIndex = _settings.Theme == Theme.Light ? 1 : 0;
            SoundEnabledCheck.IsChecked = _settings.SoundEnabled;
            // Index 0 stands for Mechanical and any unlisted value; Save maps unmatched indexes
            // back to Mechanical.
            SoundTypeCombo.SelectedIndex = _settings.KeyboardSounds switch
            {
                KeyboardSoundType.Typewriter => 1,
                KeyboardSoundType.Silent => 2,
                _ => 0
            };
            FontSizeSlider.Value = _settings.FontSize;
            FontSizeValueText.Text = _settings.FontSize.ToString();
            ShowKeyboardCheck.IsChecked = _settings.ShowKeyboard;
            AutosaveSlider.Value = _settings.AutosaveInterval;
            AutosaveValueText.Text = _settings.AutosaveInterval.ToString();
        }

        private void FontSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise ValueChanged while InitializeComponent is still building the
            // controls, before this label exists, so it may be null here.
            if (FontSizeValueText != null)
                FontSizeValueText.Text = ((int)e.NewValue).ToString();
        }

        private void AutosaveSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (AutosaveValueText != null)
                AutosaveValueText.Text = ((int)e.NewValue).ToString();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            _settings.Theme = ThemeCombo.SelectedIndex == 1 ? Theme.Light : Theme.Dark;
            _settings.SoundEnabled = SoundEnabledCheck.IsChecked ?? false;
            _settings.KeyboardSounds = SoundTypeCombo.SelectedIndex switch
            {
                1 => KeyboardSoundType.Typewriter,
                2 => KeyboardSoundType.Silent,
                _ => KeyboardSoundType.Mechanical
            };
            // The cast truncates the slider's double, so 14.7 is stored as 14.
            _settings.FontSize = (int)FontSizeSlider.Value;
            _settings.ShowKeyboard = ShowKeyboardCheck.IsChecked ?? false;
            _settings.AutosaveInterval = (int)AutosaveSlider.Value;

            // All fields are copied into _settings before this single UpdateSettings call.
            _dataService.UpdateSettings(_settings);
            SettingsChanged = true;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
