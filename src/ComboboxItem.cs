/*
 * Pairs display text with a value; ToString returns the text.
 */
namespace TelriRio
{
    public class ComboboxItem
    {
        public string Text;
        public object Value;
        public override string ToString()
        {
            return Text;
        }
    }
}
