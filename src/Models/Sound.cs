/*
 * Lists keystroke sound styles; Silent turns off keystroke and completion sounds.
 */
namespace BribeRo.Models
{
    public enum KeyboardSoundType
    {
        Mechanical,
        Silent,
        Typewriter
    }
}
