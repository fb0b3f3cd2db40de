/*
 * Asset that stores an icon, a title, a flag and an array of sections, each holding heading, text,
 * link text and URL.
 */
using UnityEngine;

public class Readme : ScriptableObject
{
	public Texture2D icon;
	public string title;
	[System.Serializable]
	public class Section
	{
		public string heading, text, linkText, url;
	}
	public Section[] sections;
	public bool loadedLayout;
}
