/*
 * Defines the two colour theme choices, light and dark.
 */
namespace BribeRo.Models
{
    public enum Theme
    {
        Light,
        Dark
    }
}
