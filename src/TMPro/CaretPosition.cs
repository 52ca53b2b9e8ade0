/*
 * Caret side values: None, Left or Right.
 */
namespace TMPro
{
    public enum CaretPosition { None, Left, Right };
}
