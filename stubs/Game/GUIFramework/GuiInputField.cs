// Stand-in for the game's GuiInputField text field (the host game's GUIFramework, not available here).
using TMPro;

namespace GUIFramework
{
    public class GuiInputField : TMP_InputField
    {
    }
}
