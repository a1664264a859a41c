using System;
using System.IO;
using ELSALIA.GallerySystem;
using UnityEditor;
using UnityEngine;

namespace Example
{
    public sealed partial class MainScene
    {
        private static string editorProject;

        /// <summary>
        /// The editor's MediaSOCreateTool, its folders in the project folder the editor stand-in works in:
        /// ELSALIA_EDITOR_PROJECT when set, else a folder made under the temp folder for the run and removed
        /// when the program ends. Its Assets/MediaTool is made anew with the tool's sources: photos in booth
        /// sub-folders, thumbnails named by CSV key, the booth photos' CSV and a default thumbnail.
        /// </summary>
        private static void CreateMediaTool()
        {
            if (editorProject == null)
            {
                string project = Environment.GetEnvironmentVariable("ELSALIA_EDITOR_PROJECT");
                if (string.IsNullOrEmpty(project))
                {
                    project = Directory.CreateTempSubdirectory("elsalia-editor-").FullName;
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(project, true);
                }

                editorProject = project;
            }

            AssetDatabase.ProjectFolder = editorProject;
            string folder = Path.Combine(editorProject, "Assets/MediaTool");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            string[] textures =
            {
                "Photos/Booth1/Street1.png", "Photos/Booth1/Street2.jpg", "Photos/Booth2/Film1.png",
                "Thumbnails/Booth1_Street_1.png", "Thumbnails/Booth2_Film_1.png", "DefaultThumbnail.png"
            };
            foreach (string texture in textures)
            {
                WriteAsset(folder, texture, "");
            }

            WriteAsset(folder, "Photos/ReadMe.txt", "Not a texture.\n");
            WriteAsset(folder, "BoothPhotos.csv", "Key,Remarks,FileName,LabelNotes\n" +
                                                  "Booth1_Street_1,\"Old street, morning\",Street1.png,Front page\n" +
                                                  "Booth1_Street_2,Night market,Street2.jpg,\n" +
                                                  "Booth2_Film_1,\"Poster \"\"Opera\"\"\",Film1.png,Lobby\n" +
                                                  "Booth2_Short,two columns\n");
            AssetDatabase.Refresh();

            new GameObject("MediaSOCreateTool").AddComponent<MediaSOCreateTool>()
                .Set("sourceFolderPath", "Assets/MediaTool/Photos")
                .Set("thumbnailSearchFolder", "Assets/MediaTool/Thumbnails")
                .Set("outputFolderPath", "Assets/MediaTool/SoData")
                .Set("csvFile", AssetDatabase.LoadAssetAtPath<TextAsset>("Assets/MediaTool/BoothPhotos.csv"))
                .Set("defaultThumbnail", AssetDatabase.LoadAssetAtPath<Sprite>("Assets/MediaTool/DefaultThumbnail.png"));
        }

        private static void WriteAsset(string folder, string path, string content)
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }
    }
}
