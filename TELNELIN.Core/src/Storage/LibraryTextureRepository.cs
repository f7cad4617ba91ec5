using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored textures of the texture library, in the <c>library_textures</c> collection.</summary>
public sealed class LibraryTextureRepository(TelnelinDatabase database)
    : StoredCollection<LibraryTexture>(database, "library_textures"), ILibraryTextureRepository
{
    /// <inheritdoc />
    public LibraryTexture? FindBySha(string sha256) =>
        Collection.FindOne(t => t.Sha256 == sha256);
}
