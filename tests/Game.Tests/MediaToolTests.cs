/*
 * Runs MediaSOCreateTool's scan and generate actions and checks what they count and write. Each
 * test sets options through Set, calls one action, and then reads the results back. Private
 * counters are read by reflection, written .asset files are parsed as JSON under SoData, and GUIDs
 * come from AssetDatabase. Texture tests expect one asset per texture in its booth folder. CSV
 * tests expect one asset per complete row, with its columns copied into fields and a thumbnail
 * matched by key or a default one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using ELSALIA.GallerySystem;
using Example;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// MediaSOCreateTool's Inspector buttons, pressed on MainScene's tool over the sources the scene
    /// makes for the run (three photos in two booth folders, two key-named thumbnails, a CSV).
    /// </summary>
    public class MediaToolTests
    {
        private readonly MediaSOCreateTool tool;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own scene and tool.
        /// Clearing the logs drops setup messages, so Warnings reports only the test's own.
        /// </summary>
        public MediaToolTests()
        {
            Play.Scene();
            tool = GameObject.Find("MediaSOCreateTool").GetComponent<MediaSOCreateTool>();
            Play.Logs.Clear();
        }

        /// <summary>
        /// Reads a private int field by name; if the name does not exist, GetField returns null and
        /// the test fails.
        /// </summary>
        private int Count(string field) =>
            (int)typeof(MediaSOCreateTool).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tool);

        /// <summary>
        /// Parses an asset written under SoData as JSON, so serialized fields can be read by name;
        /// object references appear as objects carrying a guid.
        /// </summary>
        private static JsonObject Asset(string path) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(AssetDatabase.ProjectFolder, "Assets/MediaTool/SoData", path))).AsObject();

        private static string Guid(string path) => AssetDatabase.AssetPathToGUID("Assets/MediaTool/" + path);

        /// <summary>
        /// Lists every .asset under SoData as relative paths, sorted ordinally and joined with
        /// spaces, so one string comparison checks both the set of files and their folders.
        /// </summary>
        private static string AssetFiles() =>
            string.Join(" ", Directory.GetFiles(Path.Combine(AssetDatabase.ProjectFolder, "Assets/MediaTool/SoData"), "*.asset",
                    SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(Path.Combine(AssetDatabase.ProjectFolder, "Assets/MediaTool/SoData"), f))
                .OrderBy(f => f, StringComparer.Ordinal));

        [Fact]
        public void ScanSourceFolder_CountsTheTexturesAndTheAssetsStillToCreate()
        {
            // Three textures with no assets yet give three to create. After generating, a rescan
            // finds none left, and with overwriteExisting all three count again.
            tool.ScanSourceFolder();
            Assert.Equal(3, Count("foundTextureCount"));
            Assert.Equal(3, Count("willCreateCount"));

            tool.GenerateMediaSOFiles();
            tool.ScanSourceFolder();
            Assert.Equal(0, Count("willCreateCount"));

            tool.Set("overwriteExisting", true).ScanSourceFolder();
            Assert.Equal(3, Count("willCreateCount"));
        }

        [Fact]
        public void GenerateMediaSOFiles_WritesAPhotoPerTextureAsTheSourceFoldersLie()
        {
            tool.GenerateMediaSOFiles();

            // Each texture yields a PhotoSO named after its file, in the folder of its booth. The
            // key is the texture's asset path, and thumbnail holds the texture's GUID.
            Assert.Equal("Booth1/Street1.asset Booth1/Street2.asset Booth2/Film1.asset", AssetFiles());
            JsonObject street = Asset("Booth1/Street1.asset");
            Assert.Equal("ELSALIA.GallerySystem.PhotoSO, Game", (string)street["m_Script"]);
            Assert.Equal("Street1", (string)street["mediaID"]);
            Assert.Equal("Photo", (string)street["mediaType"]);
            Assert.Equal("Assets/MediaTool/Photos/Booth1/Street1.png", (string)street["addressableKey"]);
            Assert.Equal(Guid("Photos/Booth1/Street1.png"), (string)street["thumbnail"]["guid"]);
        }

        [Fact]
        public void GenerateMediaSOFiles_ExistingAssetIsSkippedOverwrittenOrUpdated()
        {
            tool.GenerateMediaSOFiles();
            string created = Guid("SoData/Booth1/Street1.asset");

            // Without overwrite, the existing asset is skipped, so turning off useAssetPathAsKey
            // leaves its path key unchanged.
            tool.Set("useAssetPathAsKey", false).GenerateMediaSOFiles();
            Assert.Equal("Assets/MediaTool/Photos/Booth1/Street1.png", (string)Asset("Booth1/Street1.asset")["addressableKey"]);

            // Overwriting recreates the asset: it takes the texture's GUID as its key and gets a
            // new asset GUID.
            tool.Set("overwriteExisting", true).GenerateMediaSOFiles();
            Assert.Equal(Guid("Photos/Booth1/Street1.png"), (string)Asset("Booth1/Street1.asset")["addressableKey"]);
            string overwritten = Guid("SoData/Booth1/Street1.asset");
            Assert.NotEqual(created, overwritten);

            // updateExisting rewrites the key back to the path in place, so the asset GUID from
            // the overwrite is kept.
            tool.Set("useAssetPathAsKey", true).Set("updateExisting", true).GenerateMediaSOFiles();
            Assert.Equal("Assets/MediaTool/Photos/Booth1/Street1.png", (string)Asset("Booth1/Street1.asset")["addressableKey"]);
            Assert.Equal(overwritten, Guid("SoData/Booth1/Street1.asset"));
        }

        [Fact]
        public void GenerateMediaSOFiles_AsYouTubeVideos_Are360WithTheNamePrefix()
        {
            // The target enum is a private nested type, reached by reflection. As YouTubeVideoSO,
            // each file gets the prefix, mediaType Video360 and is360Video true, and still uses
            // the texture as its thumbnail.
            Type target = typeof(MediaSOCreateTool).GetNestedType("GenerateTargetType", BindingFlags.NonPublic);
            tool.Set("generateTargetType", Enum.Parse(target, "YouTubeVideoSO")).Set("fileNamePrefix", "Video_").GenerateMediaSOFiles();

            JsonObject film = Asset("Booth2/Video_Film1.asset");
            Assert.Equal("ELSALIA.GallerySystem.YouTubeVideoSO, Game", (string)film["m_Script"]);
            Assert.Equal("Video360", (string)film["mediaType"]);
            Assert.True((bool)film["is360Video"]);
            Assert.Equal(Guid("Photos/Booth2/Film1.png"), (string)film["thumbnail"]["guid"]);
        }

        [Fact]
        public void ScanCsvFile_CountsTheEntriesAndTheMatchedThumbnails()
        {
            tool.ScanCsvFile();

            // The header and the two-column row are not entries.
            Assert.Equal(3, Count("foundCsvEntryCount"));
            // Two of the three entries find a thumbnail named by their key, and all three are
            // still to create.
            Assert.Equal(2, Count("matchedThumbnailCount"));
            Assert.Equal(3, Count("willCreateCount"));
        }

        [Fact]
        public void GenerateFromCsv_WritesAnAssetPerEntryInItsBoothFolder()
        {
            tool.GenerateFromCsv();

            // Each entry's key names its asset, filed in the booth folder shown by the key's
            // leading part.
            Assert.Equal("Booth1/Booth1_Street_1.asset Booth1/Booth1_Street_2.asset Booth2/Booth2_Film_1.asset", AssetFiles());
            JsonObject street = Asset("Booth1/Booth1_Street_1.asset");
            Assert.Equal("Booth1_Street_1", (string)street["mediaID"]);
            Assert.Equal("Old street, morning", (string)street["developRemarks"]);
            Assert.Equal("Front page", (string)street["labelNotes"]);
            Assert.True((bool)street["hasTitle"]);
            // The term joins the category and the key: "Booth Photos" plus "/" plus
            // Booth1_Street_1.
            Assert.Equal("Booth Photos/Booth1_Street_1", (string)street["titleLocKey"]["mTerm"]);
            Assert.Equal(Guid("Thumbnails/Booth1_Street_1.png"), (string)street["thumbnail"]["guid"]);
            // An entry with no matching thumbnail gets the default one, and a quoted remark keeps
            // its inner quotes.
            Assert.Equal(Guid("DefaultThumbnail.png"), (string)Asset("Booth1/Booth1_Street_2.asset")["thumbnail"]["guid"]);
            Assert.Equal("Poster \"Opera\"", (string)Asset("Booth2/Booth2_Film_1.asset")["developRemarks"]);
        }

        [Fact]
        public void GenerateFromCsv_WithoutBoothFoldersOrCategory_WritesFlatWithTheKeyAsTerm()
        {
            // Without booth folders the files lie flat, and with an empty category the term is
            // just the key.
            tool.Set("organizeByBooth", false).Set("i2CategoryPrefix", "").GenerateFromCsv();

            Assert.Equal("Booth1_Street_1.asset Booth1_Street_2.asset Booth2_Film_1.asset", AssetFiles());
            Assert.Equal("Booth2_Film_1", (string)Asset("Booth2_Film_1.asset")["titleLocKey"]["mTerm"]);
        }

        [Fact]
        public void MissingOrEmptySourceOrCsv_WarnsAndCreatesNothing()
        {
            // Four bad inputs: a missing folder, an empty folder made just above, no CSV, and a
            // header-only CSV. Each must log exactly its own warning, in this order, and none may
            // create the SoData folder.
            tool.Set("sourceFolderPath", "Assets/MediaTool/Missing").GenerateMediaSOFiles();
            AssetDatabase.CreateFolder("Assets/MediaTool", "Empty");
            tool.Set("sourceFolderPath", "Assets/MediaTool/Empty").GenerateMediaSOFiles();
            tool.Set("csvFile", null).GenerateFromCsv();
            tool.Set("csvFile", new TextAsset("Key,Remarks,FileName,LabelNotes\n") { name = "HeaderOnly" }).GenerateFromCsv();

            Assert.Equal(new[]
            {
                "[MediaSOCreateTool] Folder not found: Assets/MediaTool/Missing",
                "[MediaSOCreateTool] No textures found in Assets/MediaTool/Empty",
                "[MediaSOCreateTool] No CSV file assigned!",
                "[MediaSOCreateTool] No entries found in HeaderOnly"
            }, Play.Warnings());
            Assert.False(Directory.Exists(Path.Combine(AssetDatabase.ProjectFolder, "Assets/MediaTool/SoData")));
        }
    }
}
