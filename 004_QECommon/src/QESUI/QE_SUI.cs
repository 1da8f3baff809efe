/*
 * Delegate that produces a text box's text from its current text and a mapper.
 */
namespace QESUI
{
    public delegate string OnDynamicTextUpdate(string textBoxText, TextBoxTextMapper textMapper);
}
