/*
 * Translates text through two tab-separated tables under ./Language. Default.tsv maps original
 * strings to keys such as str0012, and one file per language maps those keys to translated text.
 * LoadStringTabsFromFile fills both tables. GetTranslationByOriginal then follows original to key
 * to translation, and returns the input unchanged at any missing step. AddToReverseDictionary
 * assigns keys to new strings, and SaveReverseDictionary writes the collected lines back to
 * Default.tsv.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;
using System;

public class Language
{
    public enum Languages { English };

    /// <summary>
    /// Holds one key-to-text map per language. A language is loaded at most once, and a second
    /// attempt logs an error and keeps the first map.
    /// </summary>
    public static Dictionary<Languages, Dictionary<string, string>> DictionaryCollection = new Dictionary<Languages, Dictionary<string, string>>();

    public static Dictionary<string, string> ReverseDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Keeps every non-empty raw line, including the header, so SaveReverseDictionary can rewrite
    /// the file in its original order.
    /// </summary>
    public static List<string> ReverseDictionaryLines = new List<string>();
    public const string ReverseDictionaryFileName = "Default.tsv";

    /// <summary>
    /// Starts as English, because an enum field defaults to its first value.
    /// </summary>
    public static Languages CurrentLanguage;

    public static void LoadStringTabsFromFile()
    {
        // The reverse table loads first, and a language table is then loaded under each key it
        // assigns.
        LoadReverseDictionary();
        LoadDictionary("English.tsv", Languages.English);
    }

    private static void LoadDictionary(string fileName, Languages language)
    {
        FileInfo dictionaryFile = new FileInfo("./Language/" + fileName);

        if(!dictionaryFile.Exists)
        {
            Debug.LogError(string.Format("Can't read dictionary file {0} for language {1}!", fileName, language));
            return;
        }

        if(DictionaryCollection.ContainsKey(language))
        {
            Debug.LogError(string.Format("Trying to read dictionary file {0} for language {1}, but dictionary already exists!", fileName, language));
            return;
        }

        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        string[] lines = File.ReadAllLines(dictionaryFile.FullName);
        foreach(string lineToProcess in lines)
        {
            if(string.IsNullOrEmpty(lineToProcess))
                continue;

            // Column 0 is the key and column 1 the text, so each data line needs at least one tab.
            // The header row, whose first column is "Key", is skipped.
            var lineItems = lineToProcess.Split('\t');
            if(lineItems[0] != "Key")
            {
                if(!dictionary.ContainsKey(lineItems[0]))
                {
                    dictionary.Add(lineItems[0], lineItems[1]);
                }
                else
                {
                    Debug.LogError(string.Format("Duplicate key in dictionary! {0}, {1}", lineItems[0], lineItems[1]));
                }
            }
        }

        DictionaryCollection.Add(language, dictionary);
        Debug.Log(string.Format("Loaded dictionary file {0} for language {1}!", fileName, language));
    }

    private static void LoadReverseDictionary()
    {
        FileInfo reverseDictionaryFile = new FileInfo("./Language/" + ReverseDictionaryFileName);
        if(!reverseDictionaryFile.Exists)
        {
            // A missing file is created empty, so the read below yields no entries.
            File.WriteAllText(reverseDictionaryFile.FullName, string.Empty);
        }

        ReverseDictionaryLines.Clear();
        string[] lines = File.ReadAllLines(reverseDictionaryFile.FullName);

        foreach(string lineToProcess in lines)
        {
            if(string.IsNullOrEmpty(lineToProcess))
                continue;

            ReverseDictionaryLines.Add(lineToProcess);
            var lineItems = lineToProcess.Split('\t');
            if(lineItems[0] != "Key")
            {
                // The columns are swapped here: the text becomes the lookup key and the code
                // becomes the value. Dictionary.Add rejects a repeated text, so each text may
                // appear only once in the file.
                ReverseDictionary.Add(lineItems[1], lineItems[0]);
            }
        }

        Debug.Log(string.Format("Loaded reverse dictionary file {0} from Language", ReverseDictionaryFileName));
    }

    /// <summary>
    /// Add a new default string. Returns the code that should be added to the actual code. String translation should be written to the dictionary later on when the entire script has been localized.
    /// </summary>
    /// <param name="text"></param>
    public static string AddToReverseDictionary(string text)
    {
        if(!ReverseDictionaryHasString(text))
        {
            string newCode = GetNextAvailableTranslationKey();

            // The entry ends with Environment.NewLine, which SaveReverseDictionary strips before
            // writing.
            string entry = string.Format("{0}\t{1}{2}", newCode, text, Environment.NewLine);
            ReverseDictionaryLines.Add(entry);
            ReverseDictionary.Add(text, newCode);
            Debug.Log(string.Format("Added new entry to reverse dictionary: {0} {1}", newCode, text));
            return newCode;
        }

        Debug.Log(string.Format("Entry {0} already in reverse dictionary, not added!", text));
        // Text that is already known keeps its existing key, so repeated calls return the same
        // code.
        return ReverseDictionary[text];
    }

    /// <summary>
    /// Saves the reverse file containing all original strings from the scripts. Was automatically generated at some point so do not rename or anything.
    /// </summary>
    public static void SaveReverseDictionary()
    {
        FileInfo reverseDictionaryFile = new FileInfo("./Language/" + ReverseDictionaryFileName);

        string[] lines = ReverseDictionaryLines.ToArray();
        for(int i = 0; i < lines.Length; i++)
        {
            // File.WriteAllLines adds its own terminator to each line. Stripping the breaks first
            // keeps every entry on a single line.
            lines[i] = RemoveLineEndings(lines[i]);
        }

        File.WriteAllLines(reverseDictionaryFile.FullName, lines);
    }

    public static string RemoveLineEndings(string value)
    {
        if(string.IsNullOrEmpty(value))
        {
            return value;
        }

        // These are the Unicode line separator (U+2028) and paragraph separator (U+2029).
        string lineSeparator = ((char)0x2028).ToString();
        string paragraphSeparator = ((char)0x2029).ToString();

        return value.Replace("\r\n", string.Empty)
                    .Replace("\n", string.Empty)
                    .Replace("\r", string.Empty)
                    .Replace(lineSeparator, string.Empty)
                    .Replace(paragraphSeparator, string.Empty);
    }

    public static string GetNextAvailableTranslationKey()
    {
        // Get biggest entry
        int biggestNum = 0;
        foreach(KeyValuePair<string, string> k in ReverseDictionary)
        {
            // Takes the first run of digits in each key. A key with no digits gives an empty
            // match, TryParse fails, and the key counts as 0.
            string keyDigits = Regex.Match(k.Value, @"\d+").Value;

            int keyNumber = 0;
            int.TryParse(keyDigits, out keyNumber);

            if(keyNumber > biggestNum)
                biggestNum = keyNumber;
        }

        biggestNum++;

        // D4 pads the number to four digits, so keys str0007 and str0012 lead to str0013. Past
        // 9999 more digits are printed.
        string newNum = string.Format("str{0:D4}", biggestNum);

        return newNum;
    }

    public static bool ReverseDictionaryHasString(string originalText)
    {
        return ReverseDictionary.ContainsKey(originalText);
    }

    public static string GetTranslationByOriginal(string originalString)
    {
        // dictionaries might be empty (when you call this from code)
        if(ReverseDictionary.Count == 0)
            LoadStringTabsFromFile();

        // not found x_x
        if(!DictionaryCollection.ContainsKey(CurrentLanguage))
            return originalString;

        // Text that has no key, or whose key has no translation, comes back unchanged.
        if(!ReverseDictionary.ContainsKey(originalString))
            return originalString;

        if(!DictionaryCollection[CurrentLanguage].ContainsKey(ReverseDictionary[originalString]))
            return originalString;

        return DictionaryCollection[CurrentLanguage][ReverseDictionary[originalString]];
    }
    
    /// <summary>
    /// Unlike GetTranslationByOriginal, this never loads the tables and does not fall back to its
    /// input.
    /// </summary>
    public static string GetTranslationByKey(string key)
    {
        // Returns the fallback text when the current language has not been loaded.
        if(!DictionaryCollection.ContainsKey(CurrentLanguage) || !DictionaryCollection[CurrentLanguage].ContainsKey(key))
            return "No translation found!";

        return DictionaryCollection[CurrentLanguage][key];
    }    
}
