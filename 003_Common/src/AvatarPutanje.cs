/*
 * Builds image paths under a caller-supplied base for avatars, frames, club symbols, badges and
 * flags using string interpolation. The methods share no state. Slika, Ram and Zastava return an
 * empty string where there is no image to show.
 */
#nullable enable
namespace Common;

/// <summary>
/// Putanje avatara/rama. Imena fajlova odgovaraju rasporedu foldera:
///   preset  -> {osnova}/avatars/presets/avatar-{ref}.png
///   upload  -> {osnova}/avatars/uploads/{ref}.png
///   okvir   -> {osnova}/avatars/frames/frame-{n}.png
///   grb     -> {osnova}/avatars/club-symbols/{simbol}.png
/// </summary>
public static class AvatarPutanje
{
    /// <summary>
    /// Kind 2 selects the uploads folder in Slika; AvatarKind values on club members use the same
    /// numbering.
    /// </summary>
    public const int KindUpload = 2;
    public const int KindGrb = 3;

    /// <summary>Slika avatara.</summary>
    public static string Slika(string osnova, int kind, string avatarRef)
    {
        // Slika returns no path for kind 3. The club-symbols path for that kind is built by
        // GrbSimbol from the symbol name.
        if (kind == KindGrb || string.IsNullOrEmpty(avatarRef)) return string.Empty;
        // Any kind other than 2 goes to presets, including 1 and unknown values. For example, kind
        // 1 with ref "7" gives "{osnova}/avatars/presets/avatar-7.png".
        return kind != KindUpload
            ? $"{osnova}/avatars/presets/avatar-{avatarRef}.png"
            : $"{osnova}/avatars/uploads/{avatarRef}.png";
    }

    /// <summary>Okvir sa ornamentima.</summary>
    public static string Ram(string osnova, int frame)
        => frame <= 0 ? string.Empty : $"{osnova}/avatars/frames/frame-{frame}.png";

    /// <summary>Grb kluba.</summary>
    public static string GrbSimbol(string osnova, string simbol)
        => $"{osnova}/avatars/club-symbols/{simbol}.png";

    /// <summary>Bedž.</summary>
    public static string Bedz(string osnova, string imageRef)
        => $"{osnova}/badges/{imageRef}.png";

    /// <summary>
    /// The country code is lowercased before use, so "DE" gives "{osnova}/flags/de.png". A null or
    /// empty code gives an empty string.
    /// </summary>
    public static string Zastava(string osnova, string kodZemlje)
        => string.IsNullOrEmpty(kodZemlje) ? string.Empty
            : $"{osnova}/flags/{kodZemlje.ToLowerInvariant()}.png";
}
