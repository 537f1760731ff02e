/*
 * Checks that strings are looked up in the bundled sheet, that a missing key comes back
 * lower-cased, and that switching the language reads another column.
 */
using Xunit;

public class LocalisationTests : SceneTest
{
	[Fact]
	public void StringsComeFromTheBundledSheetInTheChosenLanguageAndAMissingKeyComesBackAsItself()
	{
		LocalisationManager localisation = LocalisationManager.Instance;
		Assert.Equal("Victory!", localisation.GetString("UI_Title_Victory"));
		// "No_Such_Key" has no entry, so the result is the key in lower case.
		Assert.Equal("no_such_key", localisation.GetString("No_Such_Key"));

		// Another language is read from its own column.
		localisation.SetLanguage("fr");
		// The lower-case key finds the same row as "UI_Title_Victory", so the lookup ignores case.
		Assert.Equal("Victoire !", localisation.GetString("ui_title_victory"));
	}
}
