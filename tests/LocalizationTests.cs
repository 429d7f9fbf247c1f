/*
 * Loads the text table from the test assembly's folder and checks that known ids give their
 * strings, while ids past TEXT_STEAM or below zero give MISSING TEXT.
 */
using System;
using System.IO;
using Localization;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void LoadTextGivesEachLineByIdAndMissingTextOutsideThem()
    {
        DDText.loadText(Path.GetDirectoryName(typeof(LocalizationTests).Assembly.Location) + Path.DirectorySeparatorChar);
        Assert.Equal("English", DDText.getText(DDText.TEXT_Language));
        Assert.Equal("Steam", DDText.getText(DDText.TEXT_STEAM));
        Assert.Equal("MISSING TEXT", DDText.getText(DDText.TEXT_STEAM + 1));
        Assert.Equal("MISSING TEXT", DDText.getText(-1));
    }
}
