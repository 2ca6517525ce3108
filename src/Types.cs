/*
 * Generic width/height and X/Y pairs, used by the overlay's size and position overloads.
 */
namespace uEye.Types
{
    public struct Size<T>
    {
        public T Width { get; set; }
        public T Height { get; set; }
    }

    public struct Point<T>
    {
        public T X { get; set; }
        public T Y { get; set; }
    }
}
