/*
 * Three move outcomes numbered 0 to 2, with Ok as zero.
 */
namespace Businnes
{
    public enum IshodPoteza
    {
        Ok = 0,
        Sukob = 1,
        GreskaVeze = 2,
    }
}
