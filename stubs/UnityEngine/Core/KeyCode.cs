// Stand-in for Unity's KeyCode (UnityEngine): the keyboard keys, with Unity's names and numbers.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27, E = 101,
    }
}
