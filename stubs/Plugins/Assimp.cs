// Stand-in for the AssimpNet value types that src's Assimp fragments name (Vector2D, Matrix4x4, AiString).
namespace Assimp
{
    public struct Vector2D
    {
        public float X, Y;
    }

    public struct Matrix4x4
    {
        public float A1, A2, A3, A4, B1, B2, B3, B4, C1, C2, C3, C4, D1, D2, D3, D4;
    }
}

namespace Assimp.Unmanaged
{
    public struct AiString
    {
        public uint Length;
        public byte[] Data;
    }
}
