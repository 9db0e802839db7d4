// Project type: callback taking an int.
namespace Discord
{
    public delegate void IntDelegate(int value);
}
