// PageTurn imports this namespace; nothing in it is called.
namespace RectangleExtensions {
}
