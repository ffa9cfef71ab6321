/*
 * Checks that a saved language missing from the NGUI_KNOWN_LANGUAGES list is replaced by the
 * list's first entry, which is also saved back, and that setting CurrentLanguage reaches
 * Localization.language.
 */
using System;
using Mineria.GUI;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class LocalizationLanguageTests
{
    [Fact]
    public void UnknownSavedLanguageFallsBackToFirstKnown()
    {
        Environment.SetEnvironmentVariable("NGUI_KNOWN_LANGUAGES", "Korean,English");
        try
        {
            PlayerPrefs.SetString("mineria.language", "Klingon");
            Assert.Equal("Korean", LocalizationLanguage.CurrentLanguage);
            Assert.Equal("Korean", PlayerPrefs.GetString("mineria.language"));

            LocalizationLanguage.CurrentLanguage = "English";
            Assert.Equal("English", LocalizationLanguage.CurrentLanguage);
            Assert.Equal("English", Localization.language);
        }
        finally
        {
            // Cleared even when an assertion fails, so the list cannot leak into later tests of
            // the Unity collection.
            Environment.SetEnvironmentVariable("NGUI_KNOWN_LANGUAGES", null);
        }
    }
}
