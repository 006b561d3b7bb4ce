/*
 * Tests VoSaveSystem's local save files in a temporary directory made new for each run. The static
 * constructor sets Application.persistentDataPath first and then runs VoSaveSystem's type
 * initializer, because the system reads the path only once, so its Saves folder lands under the
 * temporary root. xUnit makes a new instance for each test, and the instance constructor deletes
 * the Saves folder, so every test starts with no files. Persist fills in a save's metadata before
 * writing it, the order PersistSaveLocally requires.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Galnefen.SaveSystem;
using UnityEngine;
using Xunit;

namespace LogicTests;

/// <summary>
/// The level field is what the load checks compare, to show data survives the round trip to disk.
/// </summary>
[Serializable] public class GameSave : VoSave { public int level; }

public class SaveSystemTests
{
    /// <summary>
    /// The folder the system writes to; tests read it to delete it or to drop hand-made files into
    /// it.
    /// </summary>
    static readonly string saves;

    // VoSaveSystem reads persistentDataPath once, when the type first initializes.
    static SaveSystemTests()
    {
        // The GUID in "N" format is 32 hex digits without dashes, so the root name is a single
        // path segment not used before.
        string root = Path.Combine(Path.GetTempPath(), "galnefen-savetests-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = root;
        // Forces the type initializer to run now, after the path has been set, rather than at
        // VoSaveSystem's first use.
        RuntimeHelpers.RunClassConstructor(typeof(VoSaveSystem).TypeHandle);
        saves = root + "/Saves";
    }

    public SaveSystemTests()
    {
        if (Directory.Exists(saves)) Directory.Delete(saves, true);
    }

    static async Task<GameSave> Persist(string name, int level = 0, GameSave over = null)
    {
        var save = new GameSave { level = level };
        save.metadata.name = name;
        // Without this step the save has no id, and PersistSaveLocally throws
        // InvalidSaveIdException, as the missing-save test shows.
        VoSaveSystem.UpdateSaveMetadata(save, over);
        await VoSaveSystem.PersistSaveLocally(save);
        return save;
    }

    // Job 14: persist, load by id and by name, list all, exists, delete.
    [Fact]
    public async Task PersistedSaveLoadsByIdAndNameAndIsListedUntilDeleted()
    {
        var save = await Persist("My Save!", 3);
        string id = save.metadata.saveId;
        // The id is 32 lowercase hex digits, a dash, and the name made safe: "My Save!" becomes
        // "my-save", lowercased, with the space turned into a dash and the "!" dropped.
        Assert.Matches("^[0-9a-f]{32}-my-save$", id);
        Assert.True(await VoSaveSystem.DoesLocalSaveExist(id));

        var byId = await VoSaveSystem.GetLocalSave<GameSave>(id);
        Assert.Equal(3, byId.level);
        // Lineage and date come back from disk unchanged.
        Assert.Equal(save.metadata.lineageId, byId.metadata.lineageId);
        Assert.Equal(save.metadata.date, byId.metadata.date);
        Assert.Equal(id, (await VoSaveSystem.GetLocalSaveWithName<GameSave>("My Save!")).metadata.saveId);
        Assert.Equal(id, Assert.Single(await VoSaveSystem.GetAllLocalSaves<GameSave>()).metadata.saveId);

        await VoSaveSystem.DeleteLocalSave(save);
        // DoesLocalSaveExist and DeleteLocalSave take the save object as well as its id.
        Assert.False(await VoSaveSystem.DoesLocalSaveExist(save));
        Assert.Empty(await VoSaveSystem.GetAllLocalSaves<GameSave>());
    }

    [Fact]
    public void MetadataCountsUpdatesAndOverwritesCarryTheLineage()
    {
        var a = new GameSave();
        VoSaveSystem.UpdateSaveMetadata(a);
        var first = (a.metadata.saveId, a.metadata.overwriteId, a.metadata.lineageId);
        Assert.Equal(1, a.metadata.saveCount);
        Assert.NotNull(first.lineageId);
        Assert.True(a.metadata.date > 0);

        // Updating again keeps the lineage, adds one to the count, and makes a new saveId and
        // overwriteId.
        VoSaveSystem.UpdateSaveMetadata(a);
        Assert.Equal(2, a.metadata.saveCount);
        Assert.Equal(first.lineageId, a.metadata.lineageId);
        Assert.NotEqual(first.saveId, a.metadata.saveId);
        Assert.NotEqual(first.overwriteId, a.metadata.overwriteId);

        a.metadata.saveCount = 5;
        var b = new GameSave();
        VoSaveSystem.UpdateSaveMetadata(b);
        b.metadata.saveCount = 2;
        // When b overwrites a, its count becomes a's 5 + 1 = 6, whatever b held before, and b
        // takes a's lineage.
        VoSaveSystem.UpdateSaveMetadata(b, a);
        Assert.Equal(6, b.metadata.saveCount);
        Assert.Equal(a.metadata.lineageId, b.metadata.lineageId);
    }

    [Fact]
    public async Task NameLookupMatchesTheExactNameAmongSanitizedAlikes()
    {
        // "My Save" and "my save" both end in "-my-save", so lookup by name can't rely on the id
        // alone.
        var upper = await Persist("My Save", 1);
        var lower = await Persist("my save", 2);
        var longName = await Persist("A very long save name that goes past thirty two chars", 3);
        // A name with no letters or digits leaves nothing after the hex digits, giving a
        // 32-character id with no dash.
        var blank = await Persist("  !! ", 4);

        Assert.EndsWith("-my-save", upper.metadata.saveId);
        // The long name is cut short, ending at "goes".
        Assert.EndsWith("-a-very-long-save-name-that-goes", longName.metadata.saveId);
        Assert.Equal(32, blank.metadata.saveId.Length);
        Assert.Equal(2, (await VoSaveSystem.GetLocalSaveWithName<GameSave>("my save")).level);
        Assert.Equal(1, (await VoSaveSystem.GetLocalSaveWithName(upper)).level);
        Assert.Equal(3, (await VoSaveSystem.GetLocalSaveWithName<GameSave>(longName.metadata.name)).level);
        Assert.Equal(4, (await VoSaveSystem.GetLocalSaveWithName<GameSave>("  !! ")).level);
        // Name matching is exact and case-sensitive, so "MY SAVE" matches neither save.
        Assert.False(await VoSaveSystem.DoesLocalSaveExistWithName<GameSave>("MY SAVE"));
        // A null name gives null, not an exception.
        Assert.Null(await VoSaveSystem.GetLocalSaveWithName<GameSave>((string)null));
        Assert.Equal(new[] { 1, 2, 3, 4 }, (await VoSaveSystem.GetAllLocalSaves<GameSave>()).Select(s => s.level).OrderBy(l => l));
    }

    [Fact]
    public async Task MissingOrBrokenSavesGiveTheSaveSystemExceptions()
    {
        // The Saves folder was just deleted, and listing it gives an empty result instead of an
        // error.
        Assert.Empty(await VoSaveSystem.GetAllLocalSaves<GameSave>());
        await Assert.ThrowsAsync<SaveDoesNotExistException>(() => VoSaveSystem.GetLocalSave<GameSave>("nope"));
        // Deleting an id that doesn't exist throws nothing.
        await VoSaveSystem.DeleteLocalSave<GameSave>("nope");
        await Assert.ThrowsAsync<InvalidSaveIdException>(() => VoSaveSystem.GetLocalSave<GameSave>((string)null));
        // A save whose metadata was never updated has no id to write under.
        await Assert.ThrowsAsync<InvalidSaveIdException>(() => VoSaveSystem.PersistSaveLocally(new GameSave()));

        var good = await Persist("good", 9);
        await Assert.ThrowsAsync<SaveDoesNotExistException>(() => VoSaveSystem.GetLocalSave<GameSave>("nope"));
        // Truncated JSON, a literal null and a file without the .json ending are dropped into the
        // folder beside the good save.
        File.WriteAllText(saves + "/broken.json", "{ \"level\": ");
        File.WriteAllText(saves + "/null.json", "null");
        File.WriteAllText(saves + "/notes.txt", "{}");
        await Assert.ThrowsAsync<MalformattedSaveException>(() => VoSaveSystem.GetLocalSave<GameSave>("broken"));
        // Both JSON files that don't hold a save throw MalformattedSaveException when loaded by
        // id.
        await Assert.ThrowsAsync<MalformattedSaveException>(() => VoSaveSystem.GetLocalSave<GameSave>("null"));

        // Listing skips the broken files and the .txt file and returns only the good save.
        Assert.Equal(9, Assert.Single(await VoSaveSystem.GetAllLocalSaves<GameSave>()).level);
        Assert.Equal(9, (await VoSaveSystem.GetLocalSaveWithName(good)).level);
    }
}
