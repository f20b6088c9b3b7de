/*
 * Wraps one string as its only field.
 */
namespace A {
    internal struct TextHolder {
        internal string Text;
    }
}
