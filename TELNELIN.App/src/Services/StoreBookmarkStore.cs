/*
 * Keeps store bookmarks in memory, loaded once from a JSON file under the app root and rewritten
 * whole after each change that alters the list. URLs match case-insensitively, so Add skips
 * duplicates and Remove drops every match. Read and write failures are swallowed, so the in-memory
 * list stays the working copy.
 */
using System.Text.Json;

namespace TELNELIN.App.Services;

public sealed record StoreBookmark(string Title, string Url);

public sealed class StoreBookmarkStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    private readonly string _path;
    private readonly List<StoreBookmark> _bookmarks;

    public StoreBookmarkStore(TELNELIN.Core.Storage.AppPaths paths)
    {
        _path = Path.Combine(paths.Root, "store-bookmarks.json");
        _bookmarks = Load(_path);
    }

    public IReadOnlyList<StoreBookmark> Bookmarks => _bookmarks;

    public bool Contains(string url) =>
        _bookmarks.Any(b => string.Equals(b.Url, url, StringComparison.OrdinalIgnoreCase));

    public void Add(StoreBookmark bookmark)
    {
        if (Contains(bookmark.Url))
        {
            return;
        }

        _bookmarks.Add(bookmark);
        Save();
    }

    public void Remove(string url)
    {
        // The file is saved only when at least one entry was removed.
        if (_bookmarks.RemoveAll(b => string.Equals(b.Url, url, StringComparison.OrdinalIgnoreCase)) > 0)
        {
            Save();
        }
    }

    private static List<StoreBookmark> Load(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                // A file holding JSON null yields an empty list.
                return JsonSerializer.Deserialize<List<StoreBookmark>>(File.ReadAllText(path)) ?? [];
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // A corrupt or locked file shouldn't stop the Store from working.
        }

        return [];
    }

    private void Save()
    {
        try
        {
            // The whole list is written each time, replacing the file.
            File.WriteAllText(_path, JsonSerializer.Serialize(_bookmarks, Options));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A failed save just means the bookmark doesn't persist this session.
        }
    }
}
