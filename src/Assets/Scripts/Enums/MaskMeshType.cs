/*
 * The mask meshes; Constants.MasksOf finds each mesh's skins by the mesh name plus an underscore.
 */
namespace Assets.Scripts.Enums
{
    public enum MaskMeshType
    {
        Termite = 0,
        Descendant = 1,
        Tranquil = 2,
        Guard = 3,
        Frenzied = 4,
        Plague = 5,
        Chameleon = 6,
        Skull = 7
    }
}
