/*
 * Translator keeps static, integer-keyed string tables per language, and its default language name
 * comes from LocalizedTextData, which holds a character array plus an empty cache and key.
 */
using System;
using System.Collections.Generic;

namespace Valdemex.Localization
{
	public class Translator
	{
		public Translator()
		{
		}

		/// <summary>
		/// Maps a language name to its integer-keyed strings and stays null until assigned.
		/// </summary>
		private static Dictionary<string, Dictionary<int, string>> languageTables = null;

		private static Dictionary<int, string> activeTable = null;

		private static Dictionary<int, string> defaultTable = null;

		/// <summary>
		/// Runs during Translator's static initialization, before any static member is first used.
		/// </summary>
		private static string defaultLanguage = LocalizedTextData.GetText(null, 1464786861, 8);
	}
}

internal sealed partial class LocalizedTextData
{
	private static readonly Array Key;

	private static readonly object Data;

	private static readonly object Cache;

	static LocalizedTextData()
	{
		Data = new char[]
		{
			'萤',
			'萣',
			'萤',
			'躮',
			'뉐',
			'곪',
			'벞',
			'頟',
			'뭄',
			'黒',
			'읶',
			'읶',
			'읷',
			'錊',
			'錏',
			'錈',
			'걙',
			'觺',
			'ꚽ',
			'馤',
			'ꕖ',
			'桀',
			'桋',
			'桃',
			'巜',
			'拇',
			'帽',
			'䂎',
			'僺',
			'瑽',
			'圧',
			'犇',
			'巑',
			'拌',
			'帒'
		};
		// Both arrays start empty: four cache slots and eight key characters.
		Cache = new string[4];
		Key = new char[8];
	}
}

namespace Buffers
{
	internal sealed class ByteStore
	{
		internal static byte[] Bytes;
	}

	internal sealed class CharStore
	{
		internal static char[] Chars;
	}
}
