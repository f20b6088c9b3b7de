/*
 * Pairs an immutable value with its display text; ToString returns that text, so lists show it.
 */
namespace GaltaVan.Mvvm
{
    public class ValueTextItem<T>
    {
        public ValueTextItem(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public T Value { get; }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}
