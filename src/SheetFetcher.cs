/*
 * Turns sheet text into a string[][] table and passes it to a registered callback. The text comes
 * from a download of URL, from text cached in PlayerPrefs, or from a bundled TextAsset. Awake
 * loads the cache or the bundled file right away so data exists early, then starts Download.
 * Download waits until the static Initialize is called, and it fetches only when no saved
 * timestamp parses or enough time has passed. curFile is set before each parse and picks the row
 * separator that CSVToData uses. CSVToData reports whether the table changed, and only a change
 * re-triggers the callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System;

public class SheetFetcher : MonoBehaviour
{
    public enum SplitCode
    {
        N, R
    }

    public enum CurrentFile
    {
        None,
        Download,
        Cache,
        Fallback
    }

    public enum CropStyle
    {
        None,
        All,
        Download,
        Fallback
    }

    public string Name = "unnamed";
    public string URL = "Enter google sheet URL here.";
    public SplitCode splitCode = SplitCode.R;
    public delegate void ReadDataDelegate(string[][] data);

    private ReadDataDelegate callback;

    public CropStyle cropStyle = CropStyle.None;
    public int cropX = 0;
    public int cropY = 0;
    public TextAsset fallBackFile;
    public bool logData;
    public bool fallbackOnly;
    private string[][] data;
    private string log = string.Empty;
    private bool download = true;
    private bool awakeRan;
    private CurrentFile curFile = CurrentFile.None;

    private static bool initialized;


    /// <summary>
    /// Cached text has each '\r' swapped for this char and every '\n' removed, so cached rows can
    /// only be split on it.
    /// </summary>
    static char localChar = '^';


    /// <summary>
    /// Guarded by awakeRan because ReadData can call this before Unity does. StartCoroutine runs
    /// Download up to its first yield at once, so clearing download below affects it only while it
    /// is still waiting for Initialize.
    /// </summary>
    void Awake()
    {
        if (awakeRan) return;
        string csv = string.Empty;
        bool cropData = false;
        if (logData)
            log += "SheetFetcher (" + Name + ") Awake\n";
        LoadFallBack(ref csv, ref cropData);
        StartCoroutine(Download());

        CSVToData(csv, cropData);

        if (fallbackOnly)
            download = false;

        awakeRan = true;

        Log();
    }

    void Log()
    {
        if (logData)
        {
            TDebug.Log(log);
            log = string.Empty;
        }
    }

    /// <summary>
    /// Every instance's Download loops once per frame until this has been called.
    /// </summary>
    public static void Initialize()
    {
        initialized = true;
    }

    public void ReadData(ReadDataDelegate callback)
    {
        if (!awakeRan)
            Awake();
        // Only the first non-null callback is stored. Later callers get the current data once and
        // are not called on updates; a null callback hands the data to the stored one.
        if (callback != null && this.callback == null)
            this.callback = callback;
        else if (callback == null)
            callback = this.callback;
        if (logData)
            log += "SheetFetcher (" + Name + ") Awake\nReadData Called\n";
        // Data is handed back without a reload only when no download is pending and a non-empty
        // table is already parsed.
        if (!download && data != null && data.Length > 0)
        {
            if (logData)
                log += "Data already loaded, calling callback";
            if (callback != null)
                callback(data);
            Log();
            return;
        }
        if (logData)
            log += "Data not loaded, Loading.\n";

        // Lets the Download started below go ahead; Download clears the flag again before it
        // fetches.
        download = true;
        
        // Callers get the older table at once; Download calls the stored callback again only if
        // the new table differs.
        if (data != null && data.Length > 0)
        {
            if (logData)
                log += "We have backup data loaded, Returning data and loading new data.\n";
            if (callback != null)
                callback(data);
            StartCoroutine(Download());
        }
        else
            StartCoroutine(Download());
    }

    IEnumerator Download()
    {
        while (!initialized)
            yield return new WaitForEndOfFrame();
        if (download)
        {
            download = false;
            DateTime lastUpdate = DateTime.Now;
            // The key is per Name; the stored value is the UTC time of the last successful
            // download.
            string lastDownload = PlayerPrefs.GetString("sheetFetcher_" + Name + "_date", "");
            string csv = string.Empty;
            bool fallBack = true;
            bool cropData = false;
            bool commenceDownload = false; ;
            if (string.IsNullOrEmpty(lastDownload) || !DateTime.TryParse(lastDownload, out lastUpdate))
                commenceDownload = true;
            else
            {
                TimeSpan sinceLastDownload = (DateTime.UtcNow - lastUpdate);
                // TimeSpan.Days counts whole days, so 47 hours gives 1 and does not fetch, while
                // 48 hours gives 2 and fetches.
                if (sinceLastDownload.Days > 1)
                    commenceDownload = true;
                if (logData)
                    log += "Download time differance: " + sinceLastDownload.TotalMinutes + "Minutes.\n";


            }
            // With no connection the fetch is skipped and the cache or bundled file is used
            // instead.
            commenceDownload = commenceDownload && ConnectionChecker.Instance.ConnectedToNet();
            if (commenceDownload)
            {
                WWW sheet = new WWW(URL);
                yield return sheet;
                if (sheet.isDone && string.IsNullOrEmpty(sheet.error))
                {
                    fallBack = false;
                    csv = sheet.text;
                    curFile = CurrentFile.Download;

                    // For example, "a,b\r\nc,d" is saved as "a,b^c,d".
                    string save = csv.Replace('\r', localChar);
                    save = save.Replace("\n", string.Empty);
                    PlayerPrefs.SetString("sheetFetcher_" + Name + "_date", DateTime.Now.ToUniversalTime().ToString());
                    PlayerPrefs.SetString("sheetFetcher_" + Name + "_data", save);
                    if (cropStyle == CropStyle.Download || cropStyle == CropStyle.All)
                        cropData = true;
                }
                else
                    TDebug.LogError("Failed to download file from: " + URL + "\nError Code: " + sheet.error);
                sheet.Dispose();
            }

            // fallBack is still true here when the fetch was skipped or returned an error.
            if (fallBack)
                LoadFallBack(ref csv, ref cropData);
            if (logData)
                log += "Loaded data for " + Name + "\nDownloaded: " + !fallBack + "\n";
            // If the text parses to the same table as before, no callback is made.
            bool doCallback = CSVToData(csv, cropData);
            if (callback != null && doCallback)
                callback(data);
            Log();
        }
    }

    /// <summary>
    /// The cache wins unless fallbackOnly is set or the cache is empty. Cached text counts as
    /// downloaded when deciding whether to crop.
    /// </summary>
    void LoadFallBack(ref string csv, ref bool cropData)
    {
        if (logData)
            log += "Loading fallback using ";
        csv = PlayerPrefs.GetString("sheetFetcher_" + Name + "_data", "");
        if (fallbackOnly || string.IsNullOrEmpty(csv))
        {
            csv = fallBackFile.text;
            curFile = CurrentFile.Fallback;
            if (logData)
                log += "fallback file.";
            if (cropStyle == CropStyle.Fallback || cropStyle == CropStyle.All)
                cropData = true;
        }
        else
        {
            curFile = CurrentFile.Cache;
            if (logData)
                log += "cached downloaded data.";
            if (cropStyle == CropStyle.Download || cropStyle == CropStyle.All)
                cropData = true;
        }

        if (logData)
            log += "\nCrop Data: " + cropData + ", x: " + cropX + ", Y: " + cropY + "\n";
    }

    /// <summary>
    /// Replaces data with the parsed table and returns true if it differs from the old one. Empty
    /// input returns false and leaves data untouched.
    /// </summary>
    bool CSVToData(string csv, bool crop)
    {
        if (string.IsNullOrEmpty(csv))
        {
            TDebug.LogError("Cannot CSVToData is CSV is empty or null, " + Name);
            return false;
        }
        string[][] previousData = data;
        int cY = 0;
        int cX = 0;
        int index = 0;
        // cropY rows are dropped from the top, and cropX cells from the start of every row.
        if (crop)
        {
            cY = cropY;
            cX = cropX;
        }

        char split = '\r';

        // With curFile None the separator stays '\r'.
        switch (curFile)
        {
            case CurrentFile.Download:
            case CurrentFile.Fallback:
                switch (splitCode)
                {
                    case SplitCode.N:
                        split = '\n';
                        break;
                    default: // SplitCode.R
                        split = '\r';
                        break;
                } break;
            case CurrentFile.Cache:
                split = localChar;
                break;
        }
        

        // Text with "\r\n" endings leaves a stray '\n' or '\r' on each line, and the cell pattern
        // skips both.
        string[] lines = csv.Split(split, StringSplitOptions.RemoveEmptyEntries); // Splits data by row
        if (logData)
        {
            Debug.Log(csv);
            log += "\nRunning CSVToData (" + Name + ")\nFile Type: " + curFile + "\nUsing split method: " + splitCode + "(" + split.ToString() + ")\nCrop: " + crop + ", X: " + cX + ", Y: " + cY + "\nrow Length: " + lines.Length + "\n";
        }
        
        
        // For example, 10 lines with cropY 2 gives 8 rows.
        data = new string[lines.Length - cY][];
        string[] row;

        for (int i = cY; i < lines.Length; i++)
        {
            row = SpiltCsvLine(lines[i]);
            if (cX != 0)
            {

                int idex = 0;
                // For example, a 5-cell row with cropX 1 keeps cells 1 to 4.
                string[] trimedRow = new string[row.Length - cX];
                for (int k = cX; k < row.Length; k++)

                    trimedRow[idex++] = row[k];
                row = trimedRow;
            }

            data[index++] = row;
        }

        if (logData)
            log += "Data length: " + data.Length + " (" + data[0].Length + ")\n";
        // Any change in row count, row length or cell text counts as a change. No previous table
        // also counts as a change.
        bool unchanged = previousData != null && previousData.Length == data.Length;
        if (unchanged)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i].Length != previousData[i].Length)
                {
                    unchanged = false;
                    break;
                }
                for (int j = 0; j < data[i].Length; j++)
                {
                    if (data[i][j] != previousData[i][j])
                    {
                        unchanged = false;
                        break;
                    }
                }
                if (!unchanged) break;
            }
        }
        return !unchanged;
    }

    /// <summary>
    /// Spilts a CSV by nicely taking into account cells that contain quotes, commas ect.
    /// </summary>
    /// <param name="csvLine">A line from a CSV file, which represents a row of data.</param>
    /// <returns>An array of strings that make up the CSV line.</returns>
    string[] SpiltCsvLine(string csvLine)
    {
        // Each match gives one cell: quoted text without its outer quotes and with doubled quotes
        // left as they are, an unquoted run up to a comma, or an empty cell before a comma. For
        // example, a,"b,c",,d gives a | b,c | (empty) | d. A trailing comma adds no empty cell.
        return (from Match m in Regex.Matches(csvLine, "(((?<x>(?=[,]+))|\"(?<x>([^\"]|\"\")+)\"|(?<x>[^,\\r\\n]+)),?)", RegexOptions.ExplicitCapture) select m.Groups[1].Value).ToArray();
        
    }

}
