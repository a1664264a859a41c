using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 媒體 SO 自動生成工具（支援材質球和 Texture2D）
    /// 使用方式：建立一個空物件，將此腳本綁在上面，在 Inspector 中點擊按鈕
    /// </summary>
    public class MediaSOCreateTool : MonoBehaviour
    {
        private enum ImportMode
        {
            FromTextureFolder,
            FromCSV
        }

        private enum GenerateTargetType
        {
            PhotoSO,
            YouTubeVideoSO
        }

        [Tooltip("Choose import source: scan texture folder or import from I2 Loc CSV")]
        [SerializeField] private ImportMode importMode = ImportMode.FromTextureFolder;

        // ==================== CSV 匯入相關資料結構 ====================

        /// <summary>
        /// CSV 匯入模式下每一列的資料結構
        /// </summary>
        private struct CsvMediaEntry
        {
            public string key;
            public string remarks;
            public string fileName;
            public string labelNotes;
        }

        [Tooltip("CSV file exported from I2 Localization (Booth Photos)")]
        [SerializeField] private TextAsset csvFile;

        [Tooltip("Default sprite to use when thumbnail is not found")]
        [SerializeField] private Sprite defaultThumbnail;

        [Tooltip("Select which SO type to generate")]
        [SerializeField] private GenerateTargetType generateTargetType = GenerateTargetType.PhotoSO;

        [Tooltip("Update mode: Update existing SO files instead of skipping or overwriting")]
        [SerializeField] private bool updateExisting = false;

        [Tooltip("Whether to overwrite existing SO files (only when Update Mode is off)")]
        [SerializeField] private bool overwriteExisting = false;

        [Tooltip("Number of textures found in source folder")]
        [SerializeField] private int foundTextureCount;

        [Tooltip("Number of entries found in CSV")]
        [SerializeField] private int foundCsvEntryCount;

        [Tooltip("Number of thumbnails matched from search folder")]
        [SerializeField] private int matchedThumbnailCount;

        [Tooltip("Number of SO files that will be created")]
        [SerializeField] private int willCreateCount = 0;

        // ==================== 掃描按鈕方法 ====================

        /// <summary>
        /// 掃描目標資料夾，統計文件數量（Inspector 按鈕調用）
        /// </summary>
        public void ScanSourceFolder()
        {
#if UNITY_EDITOR
            string[] guids = FindTextures(sourceFolderPath);
            foundTextureCount = guids.Length;
            willCreateCount = 0;
            foreach (string guid in guids)
            {
                string texturePath = AssetDatabase.GUIDToAssetPath(guid);
                if (WillWrite(GetOutputPath(GetRelativePath(texturePath, sourceFolderPath))))
                    willCreateCount++;
            }

            Debug.Log($"[MediaSOCreateTool] Found {foundTextureCount} textures in {sourceFolderPath}, {willCreateCount} SO files will be created");
#else
            Debug.LogWarning("[MediaSOCreateTool] This tool can only be used in the Unity Editor!");
#endif
        }

        /// <summary>
        /// 生成所有媒體 SO 文件（Inspector 按鈕調用）
        /// </summary>
        public void GenerateMediaSOFiles()
        {
#if UNITY_EDITOR
            string[] guids = FindTextures(sourceFolderPath);
            if (guids.Length == 0)
                return;

            int written = 0;
            foreach (string guid in guids)
            {
                string texturePath = AssetDatabase.GUIDToAssetPath(guid);
                string outputPath = GetOutputPath(GetRelativePath(texturePath, sourceFolderPath));
                if (SaveMediaSO(CreateMediaSO(texturePath, guid), outputPath))
                    written++;
            }

            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();
            Debug.Log($"[MediaSOCreateTool] Generated {written} of {guids.Length} SO files in {outputFolderPath}");
#else
            Debug.LogWarning("[MediaSOCreateTool] This tool can only be used in the Unity Editor!");
#endif
        }

        /// <summary>
        /// 掃描 CSV 檔案，統計項目數量（Inspector 按鈕調用）
        /// </summary>
        public void ScanCsvFile()
        {
#if UNITY_EDITOR
            List<CsvMediaEntry> entries = ReadCsvEntries();
            Dictionary<string, string> thumbnailMap = FindThumbnails();
            foundCsvEntryCount = entries.Count;
            matchedThumbnailCount = 0;
            willCreateCount = 0;
            foreach (CsvMediaEntry entry in entries)
            {
                if (thumbnailMap.ContainsKey(entry.key))
                    matchedThumbnailCount++;
                if (WillWrite(GetCsvOutputPath(entry.key)))
                    willCreateCount++;
            }

            Debug.Log($"[MediaSOCreateTool] Found {foundCsvEntryCount} CSV entries, {matchedThumbnailCount} thumbnails matched, {willCreateCount} SO files will be created");
#else
            Debug.LogWarning("[MediaSOCreateTool] This tool can only be used in the Unity Editor!");
#endif
        }

        /// <summary>
        /// 從 CSV 檔案生成所有媒體 SO（Inspector 按鈕調用）
        /// </summary>
        public void GenerateFromCsv()
        {
#if UNITY_EDITOR
            List<CsvMediaEntry> entries = ReadCsvEntries();
            if (entries.Count == 0)
                return;

            Dictionary<string, string> thumbnailMap = FindThumbnails();
            int written = 0;
            foreach (CsvMediaEntry entry in entries)
            {
                if (SaveMediaSO(CreateMediaSOFromCsv(entry, thumbnailMap), GetCsvOutputPath(entry.key)))
                    written++;
            }

            AssetDatabase.SaveAssets();
            AssetDatabase.Refresh();
            Debug.Log($"[MediaSOCreateTool] Generated {written} of {entries.Count} SO files from {csvFile.name}");
#else
            Debug.LogWarning("[MediaSOCreateTool] This tool can only be used in the Unity Editor!");
#endif
        }

        // ==================== 私有方法 ====================

        /// <summary>
        /// 取得相對路徑
        /// </summary>
        private string GetRelativePath(string fullPath, string sourceFolder)
        {
            // 正規化路徑分隔符
            string normalizedFullPath = fullPath.Replace('\\', '/');
            // Both paths are normalized to forward slashes before comparing, so mixed separators
            // still match.
            string normalizedSourceFolder = sourceFolder.Replace('\\', '/');

            // 確保 sourceFolder 以 / 結尾
            if (!normalizedSourceFolder.EndsWith("/"))
                normalizedSourceFolder += "/";

            // 計算相對路徑
            if (normalizedFullPath.StartsWith(normalizedSourceFolder))
            {
                // Keeps any subfolders below the source folder, e.g. "Assets/P/Booth1/a.png" under
                // "Assets/P" gives "Booth1/a.png".
                return normalizedFullPath.Substring(normalizedSourceFolder.Length);
            }

            // A path outside the source folder loses its directories and keeps only the file name.
            return Path.GetFileName(normalizedFullPath);
        }

        /// <summary>
        /// 計算輸出路徑
        /// </summary>
        private string GetOutputPath(string relativePath)
        {
            // 移除副檔名和目錄
            string fileName = Path.GetFileNameWithoutExtension(relativePath);
            // The directory part is kept so the output mirrors the source folder layout.
            string directory = Path.GetDirectoryName(relativePath);

            // 加上前綴和後綴
            string newFileName = fileName;
            // Prefix and suffix wrap the extension-less name, e.g. prefix "P_" on "Booth1/a.png"
            // gives "P_a.asset" in "Booth1".
            if (!string.IsNullOrEmpty(fileNamePrefix))
                newFileName = fileNamePrefix + newFileName;
            if (!string.IsNullOrEmpty(fileNameSuffix))
                newFileName = newFileName + fileNameSuffix;

            // 組合輸出路徑
            string outputDirectory = outputFolderPath;
            if (!string.IsNullOrEmpty(directory))
            {
                // Path.Combine may emit backslashes on Windows; they are converted back to the
                // forward slashes Unity asset paths use.
                outputDirectory = Path.Combine(outputFolderPath, directory).Replace('\\', '/');
            }

            // 完整輸出路徑
            return Path.Combine(outputDirectory, newFileName + ".asset").Replace('\\', '/');
        }

        /// <summary>
        /// 創建媒體 SO 實例
        /// </summary>
        private ScriptableObject CreateMediaSO(string texturePath, string guid)
        {
#if UNITY_EDITOR
            bool isPhoto = generateTargetType == GenerateTargetType.PhotoSO;
            ScriptableObject mediaSO = isPhoto
                ? ScriptableObject.CreateInstance<PhotoSO>()
                : (ScriptableObject)ScriptableObject.CreateInstance<YouTubeVideoSO>();
            var serialized = new SerializedObject(mediaSO);
            serialized.FindProperty("mediaID").stringValue = Path.GetFileNameWithoutExtension(texturePath);
            serialized.FindProperty("thumbnail").objectReferenceValue = LoadThumbnailSprite(texturePath);
            if (isPhoto)
            {
                serialized.FindProperty("mediaType").enumValueIndex = (int)MediaType.Photo;
                serialized.FindProperty("addressableKey").stringValue = useAssetPathAsKey ? texturePath : guid;
            }
            else
            {
                serialized.FindProperty("mediaType").enumValueIndex = (int)(createAs360Video ? MediaType.Video360 : MediaType.Video2D);
                serialized.FindProperty("is360Video").boolValue = createAs360Video;
            }

            serialized.ApplyModifiedPropertiesWithoutUndo();
            return mediaSO;
#else
            return null;
#endif
        }
        
        // ==================== CSV 匯入相關工具方法 ====================

        /// <summary>
        /// 解析 CSV 內容為項目列表（跳過標題行）
        /// </summary>
        private List<CsvMediaEntry> ParseCsvFile(string csvText)
        {
            var entries = new List<CsvMediaEntry>();
            // Split on '\n'; a quoted field with an embedded newline is joined back below.
            string[] lines = csvText.Split('\n');

            // 從索引 1 開始跳過標題行
            for (int i = 1; i < lines.Length; i++)
            {
                // Strips the '\r' left behind by CRLF line endings, as well as surrounding spaces.
                string line = lines[i].Trim('\r', ' ');
                // An odd number of quotes leaves a quoted field open, so the next line belongs to
                // the same record.
                while (line.Split('"').Length % 2 == 0 && i + 1 < lines.Length)
                {
                    line += "\n" + lines[++i].TrimEnd('\r');
                }
                if (string.IsNullOrEmpty(line))
                    continue;

                List<string> columns = ParseCsvLine(line);
                // Rows with fewer than four columns or an empty key are dropped silently, so the
                // Count checks below are always true.
                if (columns.Count >= 4 && !string.IsNullOrEmpty(columns[0]))
                {
                    entries.Add(new CsvMediaEntry
                    {
                        key = columns[0].Trim(),
                        remarks = columns.Count > 1 ? columns[1].Trim() : "",
                        fileName = columns.Count > 2 ? columns[2].Trim() : "",
                        labelNotes = columns.Count > 3 ? columns[3].Trim() : ""
                    });
                }
            }

            return entries;
        }

        /// <summary>
        /// 解析 CSV 單行，正確處理引號包裹的欄位（備註中可能含逗號）
        /// </summary>
        private List<string> ParseCsvLine(string line)
        {
            var fields = new List<string>();
            var current = new System.Text.StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (inQuotes)
                {
                    // Inside quotes a lone quote closes the field, while a doubled quote is an
                    // escaped literal quote.
                    if (c == '"')
                    {
                        // 連續兩個引號 → 跳出引號內的一個字元
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            current.Append('"');
                            // Skips the second quote of the pair so it is not read as a closing
                            // quote.
                            i++; // 跳過下一個引號
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else
                {
                    if (c == '"')
                    {
                        // The opening quote itself is not stored; quotes in the middle of an
                        // unquoted field also switch into quoted mode.
                        inQuotes = true;
                    }
                    else if (c == ',')
                    {
                        // Commas split fields only outside quotes, so remarks that contain commas
                        // stay in one field.
                        fields.Add(current.ToString());
                        current.Clear();
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
            }

            // 加入最後一個欄位
            fields.Add(current.ToString());
            return fields;
        }

        /// <summary>
        /// 計算 CSV 匯入模式的輸出路徑
        /// </summary>
        private string GetCsvOutputPath(string key)
        {
            string outputDir = outputFolderPath;

            // Without a usable prefix the asset goes straight into the output folder.
            if (organizeByBooth)
            {
                // 從 Key 開頭提取前綴作為子資料夾名
                // 例如 "Booth1_Sample_1" → "Booth1"
                string boothFolder = ExtractBoothFolder(key);
                if (!string.IsNullOrEmpty(boothFolder))
                {
                    outputDir = Path.Combine(outputFolderPath, boothFolder).Replace('\\', '/');
                }
            }

            // The key becomes the asset file name as is, so two rows with the same key map to the
            // same path.
            return Path.Combine(outputDir, key + ".asset").Replace('\\', '/');
        }

        /// <summary>
        /// 從 CSV Key 中提取 Booth 資料夾名稱
        /// 例如 "Booth1_Sample_1" → "Booth1"
        /// </summary>
        private string ExtractBoothFolder(string key)
        {
            int underscoreIndex = key.IndexOf('_');
            // The index must be greater than 0, so a key that starts with '_' or has no '_' gives
            // no subfolder.
            if (underscoreIndex > 0)
            {
                return key.Substring(0, underscoreIndex);
            }
            return "";
        }

        /// <summary>
        /// 從 CSV 單行項目建立媒體 SO（支援縮圖匹配）
        /// </summary>
        private ScriptableObject CreateMediaSOFromCsv(CsvMediaEntry entry,
            Dictionary<string, string> thumbnailMap)
        {
#if UNITY_EDITOR
            // Made as in the texture mode but without a texture (the target type and its media type),
            // then filled from the row.
            ScriptableObject mediaSO = CreateMediaSO("", "");
            var serialized = new SerializedObject(mediaSO);
            serialized.FindProperty("mediaID").stringValue = entry.key;
            serialized.FindProperty("developRemarks").stringValue = entry.remarks;
            serialized.FindProperty("labelNotes").stringValue = entry.labelNotes;
            serialized.FindProperty("hasTitle").boolValue = true;
            serialized.FindProperty("titleLocKey.mTerm").stringValue =
                string.IsNullOrEmpty(i2CategoryPrefix) ? entry.key : i2CategoryPrefix + "/" + entry.key;
            serialized.FindProperty("thumbnail").objectReferenceValue =
                thumbnailMap.TryGetValue(entry.key, out string texturePath) ? LoadThumbnailSprite(texturePath) : defaultThumbnail;
            serialized.ApplyModifiedPropertiesWithoutUndo();
            return mediaSO;
#else
            return null;
#endif
        }

        /// <summary>
        /// 載入縮圖 Sprite
        /// </summary>
        private Sprite LoadThumbnailSprite(string texturePath)
        {
#if UNITY_EDITOR
            return AssetDatabase.LoadAssetAtPath<Sprite>(texturePath);
#else
            return null;
#endif
        }

#if UNITY_EDITOR
        /// <summary>
        /// 找出資料夾內的所有 Texture2D（GUID）；資料夾不存在或沒有貼圖時警告
        /// </summary>
        private string[] FindTextures(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !AssetDatabase.IsValidFolder(folder))
            {
                Debug.LogWarning($"[MediaSOCreateTool] Folder not found: {folder}");
                return new string[0];
            }

            string[] guids = AssetDatabase.FindAssets("t:Texture2D", new[] { folder });
            if (guids.Length == 0)
                Debug.LogWarning($"[MediaSOCreateTool] No textures found in {folder}");
            return guids;
        }

        /// <summary>
        /// 縮圖搜尋資料夾內的貼圖，以檔名（不含副檔名）為 Key
        /// </summary>
        private Dictionary<string, string> FindThumbnails()
        {
            var thumbnailMap = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(thumbnailSearchFolder))
                return thumbnailMap;

            foreach (string guid in FindTextures(thumbnailSearchFolder))
            {
                string texturePath = AssetDatabase.GUIDToAssetPath(guid);
                thumbnailMap[Path.GetFileNameWithoutExtension(texturePath)] = texturePath;
            }

            return thumbnailMap;
        }

        /// <summary>
        /// 讀取 CSV 項目；沒有 CSV 或沒有項目時警告
        /// </summary>
        private List<CsvMediaEntry> ReadCsvEntries()
        {
            if (csvFile == null)
            {
                Debug.LogWarning("[MediaSOCreateTool] No CSV file assigned!");
                return new List<CsvMediaEntry>();
            }

            List<CsvMediaEntry> entries = ParseCsvFile(csvFile.text);
            if (entries.Count == 0)
                Debug.LogWarning($"[MediaSOCreateTool] No entries found in {csvFile.name}");
            return entries;
        }

        /// <summary>
        /// 輸出路徑是否會寫入（不存在，或可覆蓋／更新）
        /// </summary>
        private bool WillWrite(string outputPath)
        {
            return updateExisting || overwriteExisting || AssetDatabase.LoadAssetAtPath<ScriptableObject>(outputPath) == null;
        }

        /// <summary>
        /// 儲存 SO：已存在時依設定更新、覆蓋或跳過；回傳是否寫入
        /// </summary>
        private bool SaveMediaSO(ScriptableObject mediaSO, string outputPath)
        {
            ScriptableObject existing = AssetDatabase.LoadAssetAtPath<ScriptableObject>(outputPath);
            if (existing != null)
            {
                if (updateExisting)
                {
                    // The asset keeps its file and GUID, so references to it stay intact.
                    EditorUtility.CopySerialized(mediaSO, existing);
                    EditorUtility.SetDirty(existing);
                    Debug.Log($"[MediaSOCreateTool] Updated: {outputPath}");
                    return true;
                }

                if (!overwriteExisting)
                {
                    Debug.Log($"[MediaSOCreateTool] Skipped (exists): {outputPath}");
                    return false;
                }

                AssetDatabase.DeleteAsset(outputPath);
            }

            EnsureFolder(Path.GetDirectoryName(outputPath).Replace('\\', '/'));
            AssetDatabase.CreateAsset(mediaSO, outputPath);
            Debug.Log($"[MediaSOCreateTool] Created: {outputPath}");
            return true;
        }

        /// <summary>
        /// 建立資料夾（含上層）
        /// </summary>
        private static void EnsureFolder(string folder)
        {
            if (AssetDatabase.IsValidFolder(folder))
                return;

            string parent = Path.GetDirectoryName(folder).Replace('\\', '/');
            EnsureFolder(parent);
            AssetDatabase.CreateFolder(parent, Path.GetFileName(folder));
        }
#endif

        /// <summary>
        /// Inspector 編輯時的驗證
        /// </summary>
        private void OnValidate()
        {
            // 驗證路徑格式
            if (!string.IsNullOrEmpty(sourceFolderPath) && sourceFolderPath.EndsWith("/"))
            {
                // Trailing slashes are stripped so later path joins never produce "//".
                sourceFolderPath = sourceFolderPath.TrimEnd('/');
            }

            if (!string.IsNullOrEmpty(outputFolderPath) && outputFolderPath.EndsWith("/"))
            {
                outputFolderPath = outputFolderPath.TrimEnd('/');
            }

            if (!string.IsNullOrEmpty(thumbnailSearchFolder) && thumbnailSearchFolder.EndsWith("/"))
            {
                thumbnailSearchFolder = thumbnailSearchFolder.TrimEnd('/');
            }
        }

        // ==================== 原有欄位 ====================
        
        [Tooltip("Source folder path containing Texture2D assets (relative to Assets folder)")]
        [SerializeField] private string sourceFolderPath = "Assets/_NORVALIA/Photos";
        
        [Tooltip("Folder to search for matching Texture2D thumbnails by key name")]
        [SerializeField] private string thumbnailSearchFolder = "";

        [Tooltip("I2 Localization Category prefix (e.g. 'Booth Photos'). Leave empty if Keys are not in a category.")]
        [SerializeField] private string i2CategoryPrefix = "Booth Photos";

        [Tooltip("Organize output into Booth sub-folders (e.g. Booth1/, Booth2/)")]
        [SerializeField] private bool organizeByBooth = true;

        [Tooltip("Output folder path for generated SO assets (relative to Assets folder)")]
        [SerializeField] private string outputFolderPath = "Assets/_NORVALIA/SoData/Photos";

        [Tooltip("Set mediaType to Video360 when generating YouTubeVideoSO")]
        [SerializeField] private bool createAs360Video = true;

        [Tooltip("Prefix for generated SO file names (empty = use texture name)")]
        [SerializeField] private string fileNamePrefix = "";
        
        [Tooltip("Suffix for generated SO file names (empty = no suffix)")]
        [SerializeField] private string fileNameSuffix = "";
        
        [Tooltip("Whether to use full asset path as Addressable key (if false, uses GUID)")]
        [SerializeField] private bool useAssetPathAsKey = true;
    }
}
