using System.Collections.Generic;
using UnityEngine;
using System;

public class LocalisationManager : MonoBehaviour 
{
	public		SheetFetcher 					localFetcher;
	public		string							languageSelected;
	public	static string[]						languagesSupported = { "en-US", "en-GB", "fr", "fr-CA", "it", "de", "es", "es-MX" };
	public		bool							initialized = false;
	private 	Dictionary<string, string> 		dictionaryStrings;

	public static LocalisationManager Instance { get; private set; }

	void Awake () 
	{
		Instance = this;
		DontDestroyOnLoad (this);
		Initialise ();
	}
	
	private void Initialise ()
	{
        if (localFetcher)
            localFetcher.ReadData(new SheetFetcher.ReadDataDelegate(ReadLocal));
	}

	void OnDestroy ()
	{
		Instance = null;
	}

	public void SetLanguage (string languageNew)
	{
		for (int i = 0; i < languagesSupported.Length; i++)
			if (languagesSupported[i].Equals(languageNew, StringComparison.OrdinalIgnoreCase))
			{
				languageSelected = languageNew;
				Initialise ();
				return;
			}
		TDebug.Log(string.Format("Unsupported language {0} set. Add support to this language in languagesSupported array and data file that is being used", languageNew));
	}

    private void ReadLocal ( string [][] data )
    {
        dictionaryStrings = new Dictionary<string, string>();
        string[] entry;
        // Column 1 is the fallback when the header row has no match (in any letter case) for
        // languageSelected.
        int amount = data.Length, languageColumn = 1;
        entry = data[0];
        for (int i = 1, max = entry.Length; i < max; i++)
        {
            if (languageSelected.Equals(entry[i], StringComparison.OrdinalIgnoreCase))
                languageColumn = i;
        }

        //Parse Data
        for (int i = 1; i < amount; i++)
        {
            entry = data[i];
            if (entry.Length > 0 && !string.IsNullOrEmpty(entry[0]))
            {
                string key = entry[0].ToLower();
                // Keys are lowercased and the first row for a key wins; later duplicates are
                // dropped. A row whose trailing empty cells were trimmed reads them as empty.
                if (!dictionaryStrings.ContainsKey(key))
                    dictionaryStrings.Add(key, languageColumn < entry.Length ? entry[languageColumn] : string.Empty);
            }
        }
        initialized = true;
    }

	public string GetString (string stringIdentifier)
	{
		// Make sure we are in lower case 
		stringIdentifier = stringIdentifier.ToLower();
		string retStr;
		// A missing key returns the lowercased identifier itself, so untranslated text still shows
		// something.
		if (!dictionaryStrings.TryGetValue(stringIdentifier, out retStr))
			retStr = stringIdentifier;
		return retStr;
	}
}
