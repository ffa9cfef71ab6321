/*
 * Shows the quick-start language picker, wires one click handler per language label and highlights
 * the label for the current language code. Choosing a different language stores the new code and
 * sends the game back to the splash scene. Choosing the language already active only moves the
 * highlight.
 */
using System;
using UnityEngine;
using Mineria.GUI;

public sealed class LanguageSelector : UIControl
{
	private GameObject selectedLabel;
	
	public LanguageSelector(GameObject parent) : base("UI4/QuickStart/QuickStart-Language", parent)
	{
		UIObject.GetEventListener("EN-Label").onClick = OnEnglishClicked;
		UIObject.GetEventListener("KR-Label").onClick = OnKoreanClicked;
		UIObject.GetEventListener("JA-Label").onClick = OnJapaneseClicked;
		UIObject.GetEventListener("RU-Label").onClick = OnRussianClicked;
		DebugLog.LogErrorFormat(Mineria.GUI.LocalizationLanguage.CurrentLanguage, new object[0]);
		// A code other than en, kr, ja or ru matches no case, so no label starts highlighted.
		switch (Mineria.GUI.LocalizationLanguage.CurrentLanguage)
		{
		case "en":
			// Passing the current code makes the language test in SelectLanguage fail, so building
			// the picker never triggers a reload.
			SelectLanguage(UIObject.GetChild("EN-Label"), "en");
			break;
		case "kr":
			SelectLanguage(UIObject.GetChild("KR-Label"), "kr");
			break;
		case "ja":
			SelectLanguage(UIObject.GetChild("JA-Label"), "ja");
			break;
		case "ru":
			SelectLanguage(UIObject.GetChild("RU-Label"), "ru");
			break;
		}
	}
	
	private void SelectLanguage(GameObject label, string language)
	{
		// Only one label's background is active at a time: the previous one is switched off before
		// the new one is switched on.
		if (selectedLabel != null)
		{
			selectedLabel.GetChild("background").SetActive(false);
			selectedLabel = null;
		}
		selectedLabel = label;
		if (selectedLabel != null)
		{
			selectedLabel.GetChild("background").SetActive(true);
		}
		if (!Mineria.GUI.LocalizationLanguage.CurrentLanguage.Equals(language))
		{
			Mineria.GUI.LocalizationLanguage.CurrentLanguage = language;
			amj.hps(null);
			SH.Scene.SplashScene.NavigateToSplash();
		}
	}
	
	private void OnEnglishClicked(GameObject label)
	{
		this.SelectLanguage(label, "en");
	}
	
	private void OnKoreanClicked(GameObject label)
	{
		this.SelectLanguage(label, "kr");
	}
	
	private void OnJapaneseClicked(GameObject label)
	{
		this.SelectLanguage(label, "ja");
	}
	
	private void OnRussianClicked(GameObject label)
	{
		this.SelectLanguage(label, "ru");
	}
}
