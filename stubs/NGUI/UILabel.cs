// Stand-in for NGUI's UILabel: holds the text and works out its printed size from the text and the
// font size (half the font size per narrow character, the full size per wide one, a line per font
// size), wrapping at the width unless it resizes freely. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	public Font trueTypeFont;
	public bool supportEncoding = true;

	string mText = "";
	int mFontSize = 16;
	Overflow mOverflow = Overflow.ShrinkContent;
	Vector2 mPrinted;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; ProcessText(); }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = value; ProcessText(); }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; ProcessText(); }
	}

	public Vector2 printedSize
	{
		get { return mPrinted; }
	}

	public override int width
	{
		set { base.width = value; ProcessText(); }
	}

	public override int height
	{
		set { base.height = value; ProcessText(); }
	}

	void ProcessText()
	{
		float size = mFontSize;
		mPrinted = Print(size);
		if (mOverflow == Overflow.ResizeFreely)
		{
			mWidth = Mathf.CeilToInt(mPrinted.x);
			mHeight = Mathf.CeilToInt(mPrinted.y);
		}
		else if (mOverflow == Overflow.ResizeHeight)
			mHeight = Mathf.CeilToInt(mPrinted.y);
		else if (mOverflow == Overflow.ShrinkContent)
			while (mPrinted.y > mHeight && size > 1f) mPrinted = Print(--size);
		else if (mPrinted.y > mHeight)
			mPrinted.y = Mathf.Max(1, Mathf.FloorToInt(mHeight / size)) * size;
	}

	Vector2 Print(float size)
	{
		float max = mOverflow == Overflow.ResizeFreely ? float.MaxValue : mWidth;
		List<float> lines = new List<float>();
		foreach (string para in mText.Split('\n'))
		{
			float line = 0f, word = 0f;
			foreach (char c in para + " ")
			{
				float w = c < 0x1100 ? size / 2f : size;
				if (c == ' ' || c >= 0x1100)
				{
					if (c >= 0x1100) word += w;
					if (line > 0f && line + word > max) { lines.Add(line); line = 0f; }
					line += word;
					word = 0f;
					if (c == ' ' && line > 0f) line += w;
				}
				else word += w;
			}
			lines.Add(line > 0f ? line - size / 2f : 0f);
		}
		float widest = 0f;
		foreach (float l in lines) widest = Mathf.Max(widest, l);
		return mText.Length == 0 ? Vector2.zero : new Vector2(widest, lines.Count * size);
	}
}
