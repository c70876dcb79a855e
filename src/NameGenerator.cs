/*
 * Generates random names from character-level Markov chains: one chain for first names, one for
 * last names and one for planet names, each loaded in Start from a binary file. A chain maps a
 * context key to token counts. "parts" and "name_len" hold how many words and how many letters to
 * produce, and "initial" holds first letters. Every other key is a letter mapped to the letters
 * that followed it, and "table_len" holds each key's total weight. MarkovName draws from these
 * through SelectLink, and the public Get methods keep drawing until ValidateName accepts the
 * result. One instance is kept in a static field set in Awake, and its chains are only usable
 * after its Start has run.
 */
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
	
/*
 * Ohne NameGenerator "instance" geht hier nichts!
 * Das Script soll in der Szene einmalig vorkommen,
 * empfohlen wird aber ein ganz eigenes GameObject.
 */

public class NameGenerator : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to reach Awake; later instances remove their own component, so
	/// callers going through instance all share the chains this one loads.
	/// </summary>
	private static NameGenerator myInstance;
	public static NameGenerator instance
	{
		get
		{
			return myInstance;
		}
	}
    // Dictionaries to store the Markov chains for first names, last names and planets
    private Dictionary<string, Dictionary<string, int>> markovChain1;
    private Dictionary<string, Dictionary<string, int>> markovChain2;
    private Dictionary<string, Dictionary<string, int>> markovChain3;
    
    /// <summary>
    /// Matched anywhere in the lowercased name by ValidateName, and any hit rejects the name. It
    /// includes "-", which SelectLink returns when no token is drawn, so such names are discarded.
    /// </summary>
    private string[] bannedStrings = {
    	"trk","trg","alal","lala","yyy","aaa","kkk","sss","prj","smm","htt","skk","ttt","stt","nnn",
    	"rhl","ssk","sst","nnt","nht","ssk","uuu","ooo","llm","ppp","rrr","hhh","lll","mmm","vvv",
    	"-","nnj","brv","nnc","ielie","rrt","nng","insest","rtt","nnd","ttr","oou","rere","erer","rtr",
    	"elel","llel","nnd","llf","rnt","eee","rrc","brt","zmm","lld","ngg","rnc","ltt","brs","ntr","nns",
    	"rtt","crs","frt","ilil","ngl","nng","prt","nns","lks","ntt","anana","nanan","rll","ggg","erare","mmb",
    	"rnd","ooa","clt","arara","rarar","ileli","ncd","skl","crr","ttl","rnk","rrd","nmc","cst","rrl","wowo",
    	"owow","ncc","grs","snn","crn","rrb","rrn","snd","crd","rdd","brr","blm","gll","lerli","ndd","trt","wht",
    	"ncg","eey","brc","krt","llb","ntl","brn","thl","wrw","wnt","brb","ssw","cld","ctt","rnn","bbr","bbb",
    	"swl","spp","crl","crv","frs","grg","tss","bll","frs","wrc","lgg","mbr","rmm","wbb","swt","whn","ttc",
    	"nsb","crt","rkw","prk","prd","rrs","drc","pff","drr","brl","clm","wll","ngh","sns","grv","krs","grn",
    	"frr","gng","cck","fff","trn","prs","ddl","bls","gsp","frl","pph","trl","sbr","dgg","rng","pll","nbr",
    	"dgl","rgh","trr","fll","rrw","cch","sll","ksk","ndm","mdm","trm","dmm","sng","frg","frm","trd","drd",
    	"prr","rdg","drg","rrq",
    
	};
    
    /// <summary>
    /// Checked with EndsWith against the lowercased name; a name ending in any entry is rejected.
    /// </summary>
    private string[] bannedEndStrings = {
    	"nmb","ntt","ll","kk","pp","kst","lhm","nn","nm","lm","hts","mm","ss","rj","rm","rk","rp","rv","ett",
    	"rst","dw","rr","rtt","lv","ndr","lfk","ndg","ltt","itt","pr","nhl","int","sl","rlz","nng","chw",
    	"ngr","nc","arerl","ghn","dr","thr","tht","nsh","ntc","ldf","rgr","nzp","cc","rdd","nsc","ntm","rdm",
    	"rsc","ntn","nsg","tht","tr","rdl","df","lsp","nst","stm","tl","llt","dm","nw","rtw","ssp","rkl","sp",
    	"nsw","ffl","gl","wd","fl","dl","nnl","ntg","ngn","mbl","rd","wl","tm","cg","gsf","ldg","rth","nnl",
    	"rlb","nnk",
        
    };
    
    /// <summary>
    /// Checked with StartsWith against the lowercased name; a matching start rejects the name.
    /// </summary>
    private string[] bannedStartStrings = {
    	"rmn","rnm","ldb","mks","eee","krl","brk","krr","frn","trt","drl","cll","brm","brg","grt",
    	"chm","cll","eey","gtn","nnd","brd","grd","sck","grt","grr","stm","cht","scc","frd","sps",
    	"sts","stc","tht","ll",
        
    };
    
    /// <summary>
    /// Scanned as substrings in the same pass as bannedStrings, so an entry buried inside a longer
    /// name also rejects it.
    /// </summary>
    private string[] bannedProfanities = {
     	"anal","anus","arrse","arse","ass","ballbag","balls","ballsack","bastard","beastial","beastiality",
	    "bellend","bestial","bestiality","biatch","bitch","bloody","blow","boiolas","bollock","bollok","boner",
	    "boob","breast","buceta","bugger","bum","butt","cawk","chink","cipa","clit","cnut","cock","cok","coon",
	    "cox","crap","cum","cunilingus","cunillingus","cunnilingus","cunt","cyalis","cyberfuc","damn","dick",
	    "dildo","dink","dirsa","doggin","donkeyribber","doosh","duche","dyke","ejaculate","fag","fagging",
	    "faggitt","faggot","faggs","fagot","fanny","fanyy","fcuk","feck","felching","fellate","fellatio",
	    "flange","fook","fuck","fudgepacker","fuk","fux","gangbang","gay","goatse","god","hell","heshe","hoar",
	    "hoer","homo","hore","horniest","horny","jackoff","jap","jism","jiz","kawk","knob","kock","kondum",
	    "kum","kunilingus","labia","lmfao","lust","lusting","masochist","masterbate","masterbation","masturbate",
	    "mofo","molest","mothafuck","motherfuck","muff","mutha","muthafecker","muthafuckker","muther","mutherfucker",
	    "nazi","nigga","nigger","nob","numbnuts","nutsack","orgasim","orgasm","pawn","pecker","penis","phonesex",
	    "phuck","phuk","phuq","pimpis","piss","poop","porn","prick","pron","pube","pusse","pussi","pussy","rectum","retard",
	    "rimjaw","rimming","sadist","satan","schlong","screwing","scroat","scrote","scrotum","semen","sex","shag",
	    "shagger","shaggin","shemale","shit","skank","slut","smegma","smut","snatch","spac","spunk","teets","teez",
	    "testical","testicle","tit","tosser","turd","twat","twunt","vagina","viagra","vulva","wang","wank","whoar",
	    "whore","willies","willy","xrated","xxx",
        
    };

    // Build a Dictionary to encompass a Markov chain
    private Dictionary<string, Dictionary<string, int>> ConstructChain(string[] nameList)
    {
        // Counts, over all entries in nameList, how many parts each name has, how long each part
        // is, which letter starts it and which letter follows each letter. For example, "Ann Lee"
        // adds parts→2 once, name_len→3 twice, initials A and L, and the links A→n, n→n, L→e and
        // e→e.
        var chain = new Dictionary<string, Dictionary<string, int>>();

        for (int a = 0; a < nameList.Length; a++)
        {
            // Generate tokens for part lengths
            var parts = Regex.Split(nameList[a], @"\s+");
            // The part count is stored as a string token so it fits the same string-to-count
            // tables; MarkovName parses it back with int.TryParse.
            chain = IncrChain(chain, "parts", parts.Length.ToString());

            // iterate over name parts
            for (int b = 0; b < parts.Length; b++)
            {
                var namePart = parts[b];

                // Generate tokens for name part lengths
                chain = IncrChain(chain, "name_len", namePart.Length.ToString());

                // Substring(0, 1) requires a non-empty part. The initial keeps its case, and later
                // links are keyed by the preceding character exactly as written.
                var initChar = namePart.Substring(0, 1);
                chain = IncrChain(chain, "initial", initChar);

                var rest = namePart.Substring(1);
                var prevChar = initChar;

                // Generate markov chain
                while (rest.Length > 0)
                {
                    string chr = rest.Substring(0, 1);
                    // Each link is keyed only by the single previous character, so only one letter
                    // of context shapes the next.
                    chain = IncrChain(chain, prevChar, chr);
                    rest = rest.Substring(1);
                    prevChar = chr;
                }
            }
        }
        return ScaleChain(chain);
    }

    // Increment a Markov chain link
    private Dictionary<string, Dictionary<string, int>> IncrChain(
        Dictionary<string, Dictionary<string, int>> chain, string key, string token)
    {
        // Creates the inner table the first time a key is seen and the count the first time a
        // token is seen, so every stored count starts at 1. The chain is changed in place and
        // returned as is.
        if (chain.ContainsKey(key))
        {
            if (chain[key].ContainsKey(token))
            {
                chain[key][token]++;
            }
            else
            {
                chain[key][token] = 1;
            }
        }
        else
        {
            chain[key] = new Dictionary<string, int>();
            chain[key][token] = 1;
        }
        return chain;
    }

    // Scale a chain by taking chain links to the power of 1.3
    // Then take floor of each link.
    // Store table lengths in a separate dictionary.
    private Dictionary<string, Dictionary<string, int>> ScaleChain(Dictionary<string, Dictionary<string, int>> chain)
    {
        // One total is kept per key so SelectLink need not re-sum a table on each draw. The totals
        // are stored in the chain itself under "table_len" after the loop.
        var table_len = new Dictionary<string, int>();

        // Iterate keys
        foreach (string key1 in chain.Keys)
        {
            table_len[key1] = 0;
            // Keys are copied first because this inner dictionary's values are overwritten in the
            // loop, and changing a Dictionary while enumerating its own key collection can
            // invalidate the enumerator.
            var keyArray = new string[chain[key1].Keys.Count];
            chain[key1].Keys.CopyTo(keyArray, 0);

            // Iterate sub dict
            foreach (string key2 in keyArray)
            {
                // Scale length of table
                int linkWeigth = chain[key1][key2];
                // Raising to 1.3 widens the gap between common and rare links. Counts 1, 2, 3 and
                // 10 become 1, 2, 4 and 19, so frequent transitions gain share.
                int newLinkWeigth = (int)Mathf.Floor(Mathf.Pow(linkWeigth, 1.3f));
                chain[key1][key2] = newLinkWeigth;

                // Add up the actual table length
                table_len[key1] += newLinkWeigth;
            }
        }
        // Add the Link table lengths
        chain["table_len"] = table_len;

        return chain;
    }

    // Take a name from a Markov chain
    private string MarkovName(Dictionary<string, Dictionary<string, int>> chain)
    {
        // Select a number of parts. For example "Willy B. Goode" would
        // consist of 3 name parts: "Willy", "B." and "Goode"
        string partLenStr = SelectLink(chain, "parts");
        int partCount;
        // If the part count cannot be parsed, the name falls back to a single part.
        if (!int.TryParse(partLenStr, out partCount)) { partCount = 1; }
        var parts = new List<string>();

        // Iterate over name parts
        for (int a = 0; a < partCount; a++)
        {
            // Select length of namepart
            int partLenInt = 0;
            // On a parse failure partLenInt stays 0, so the loop below never runs and the part is
            // just the initial letter.
            int.TryParse(SelectLink(chain, "name_len"), out partLenInt);

            // Select initial letter
            string link1 = SelectLink(chain, "initial");
            var namePart = link1.ToString();
            var prevLink = link1;

            // Generate the name part
            while (namePart.Length < partLenInt)
            {
                // Each draw continues from the last appended token. With one-character tokens the
                // part grows one letter per step; for example, length 5 after the initial 'M'
                // needs four more draws.
                link1 = SelectLink(chain, prevLink);
                namePart += link1;
                prevLink = link1;
            }
            // Store part
            parts.Add(namePart);
        }

        // Parts are joined with single spaces, with none after the last.
        string name = string.Empty;
        for (int a = 0; a < parts.Count; a++)
        {
            name += parts[a];
            if (a != parts.Count - 1)
            { name += " "; }
        }
        return name;
    }

    // Select a Markov link link
    private string SelectLink(Dictionary<string, Dictionary<string, int>> chain, string key)
    {
        // Get the length of the table
        if (chain.ContainsKey("table_len") == false)
        {
            Debug.Log("ei löydy: table_len");
        }
        if (chain["table_len"].ContainsKey(key) == false)
        {
            Debug.Log("ei löydy: " + key);
            // A key with no table, such as a letter seen only at the end of names, yields "k" so
            // generation can go on.
            return "k";
        }
        int length = chain["table_len"][key];

        // Generate a random number between 0 and length
        int linkValue = (int)Mathf.Floor(Random.Range(0.0f, 1.0f) * length);

        // Walks the tokens, adding up weights until the running total exceeds the drawn value, so
        // each token is picked with probability weight/total. For example, weights a:1 and b:4
        // (total 5) give a for draw 0 and b for draws 1 to 4.
        int linkStart = 0;

        // Iterate the table subdict
        foreach (var token in chain[key].Keys)
        {
            linkStart += chain[key][token];
            if (linkValue < linkStart)
            {
                return token;
            }
        }
        // Reached only when the drawn value is not below the total; ValidateName rejects any name
        // containing "-".
        return "-";
    }

    /// <summary>
    /// Initialize the singleton instance
    /// </summary>
    public void Awake()
    {
		// DestroyImmediate(this) removes only this component and leaves its GameObject in place.
		if (myInstance != null)
		{
          DestroyImmediate(this);
          return;
        }
        if (myInstance == null)
        {
          myInstance = this;
        }
    }

	public void Start()
	{
		// Paths are relative to the process working directory. Each call replaces its chain field
		// through ref, and every Get method needs the chain it draws from to be loaded.
		LoadMarkovChainFromFile("./Data/NameTemplates/mchain1.mch", ref markovChain1);
        LoadMarkovChainFromFile("./Data/NameTemplates/mchain2.mch", ref markovChain2);
		LoadMarkovChainFromFile("./Data/NameTemplates/mchain3.mch", ref markovChain3);
	}

	/// <summary>
	/// Writes the entry count, then for each key its string, its table size and each token/count
	/// pair. BinaryWriter length-prefixes strings, which ReadString in LoadMarkovChainFromFile
	/// expects, so both methods must keep this field order.
	/// </summary>
	private void SaveMarkovChainToFile(string filename, Dictionary<string, Dictionary<string, int>> chain)
	{
		BinaryWriter output = new BinaryWriter(new FileStream(filename, FileMode.Create));

		//write entry count
		output.Write(chain.Count);
		
		Dictionary<string, Dictionary<string, int>>.Enumerator dictIt = chain.GetEnumerator();
		
		while (dictIt.MoveNext()) {
			output.Write(dictIt.Current.Key);
			output.Write(dictIt.Current.Value.Count);

			Dictionary<string, int>.Enumerator innerDict = dictIt.Current.Value.GetEnumerator();

			//write dict
			while (innerDict.MoveNext()) {
				output.Write(innerDict.Current.Key);
				output.Write(innerDict.Current.Value);
			}

		}
		
		output.Close();

	}

	private void LoadMarkovChainFromFile(string filename, ref Dictionary<string, Dictionary<string, int>> chain)
	{
		// Reads back the layout SaveMarkovChainToFile writes. Counts are kept exactly as stored
		// and not rescaled, so SelectLink relies on the file already holding the table_len entry.
		BinaryReader input = new BinaryReader(new FileStream(filename, FileMode.Open));

		int nEntries = input.ReadInt32();
		chain = new Dictionary<string, Dictionary<string, int>>();

		for (int i = 0; i < nEntries; ++i) {

			//Read  string, int pair

			string key = input.ReadString();
			int innerEntries = input.ReadInt32();

			Dictionary<string, int> innerDict = new Dictionary<string, int>();
			for (int j = 0; j < innerEntries; ++j) {
				string innerKey = input.ReadString();
				int innerValue = input.ReadInt32();
				innerDict[innerKey] = innerValue;
			}

			chain[key] = innerDict;

		}

		input.Close();

	}
	
	
    /// <summary>
    /// Generate a first and last name
    /// </summary>
    /// <returns>The name.</returns>
    public string GetName()
    {
		// Each half is regenerated on its own until it passes ValidateName, with no limit on
		// attempts.
		string first, last;
		
		do{
			first = MarkovName(markovChain1);
		} while (!ValidateName(first));
		
		do{
			last = MarkovName(markovChain2);
        } while (!ValidateName(last));
		
		// ValidateName rejects names starting with "mc" that are three characters or shorter, so a
		// surviving "Mc" name always has an index 2 to capitalize; for example, "Mcarn" becomes
		// "McArn".
		if (last.StartsWith("Mc")) {
			char[] chars = last.ToCharArray();
			chars[2] = System.Char.ToUpper(chars[2]);
			last = new string(chars);
		}
		
		return first + " " + last;
    }
	
	public string GetFirstName()
    {
		string first;
		
		do{
			first = MarkovName(markovChain1);
		} while (!ValidateName(first));
		
		return first;
    }
	
	public string GetPlanetName()
    {
		string planet;
		do{
			planet = MarkovName(markovChain3);
		} while (!ValidateName(planet));
		
		if (UnityEngine.Random.Range(0,100) > 62) {
			int rnd = UnityEngine.Random.Range(0,100);
			// 0% - 6% (6)
			if (rnd < 6)
			{planet = planet + " I";}
			// 6% - 14% (8)
			else if (rnd < 14)
			{planet = planet + " II";}
			// 14% - 24% (10)
			else if (rnd < 24)
			{planet = planet + " III";}
			// 24% - 34% (10)
			else if (rnd < 34)
			{planet = planet + " IV";}
			// 34% - 46% (12)
			else if (rnd < 46)
			{planet = planet + " V";}
			// 46% - 60% (14)
			else if (rnd < 60)
			{planet = planet + " VI";}
			// 60% - 74% (14)
			else if (rnd < 74)
			{planet = planet + " VII";}
			// 74% - 82% (8)
			else if (rnd < 82)
			{planet = planet + " VIII";}
			// 82% - 90% (8)
			else if (rnd < 90)
			{planet = planet + " IX";}
			// 90% - 94% (4)
			else if (rnd < 94)
			{planet = planet + " X";}
		}
		return planet;
	}

    /// <summary>
    /// Returns each character's numeric code followed by a space; for example, "Ab" gives "65 98 ".
    /// </summary>
    private string PrintAsASCII(string text)
    {
        string ascii = string.Empty;
        for (int i = 0; i < text.Length; i++)
        {
            ascii += ((int)text[i]) + " ";
        }
        return ascii;
    }

    /// <summary>
    /// Filter the specified name to match it to some extent
    /// to basic vowel-consonant rules of English etc.
    /// </summary>
    /// <param name="name">name.</param>
    private bool ValidateName(string name)
    {
        // Lowercasing first lets every rule and word list compare against lowercase letters only.
        name = name.ToLower();

        for (int i = 0; i < name.Length; i++)
        {
            if (((int)name[i]) == 228 || ((int)name[i]) == 246 || ((int)name[i]) == 229 )
            {
                //å ö ä jätetään pois
                return false;
            }
        }

        // Vowel rule
        int vowels = 0;
        for (int i = 0; i < name.Length; i++)
        {
            // Counts runs of consecutive vowels. A run is checked when a non-vowel ends it and
            // once more after the loop for a run at the end, so more than three in a row, as in
            // "Aeiou", fails.
            if (name[i] == 'a' || name[i] == 'e' || name[i] == 'i' || name[i] == 'o' || name[i] == 'u' || name[i] == 'y'
            || ((int)name[i]) == 228 || ((int)name[i]) == 246)
            {
                vowels++;
            }
            else
            {
                if (vowels > 3) { return false; }
                vowels = 0;
            }
        }

        if (vowels > 3) { return false; }

        // Consonant rule
        vowels = 0;
        for (int i = 0; i < name.Length; i++)
        {
            // Uses the same run logic for the listed consonants. Since y is not among them, it
            // breaks a run: "strk" (four) fails, while "stryk" passes this rule.
            if (name[i] == 'q' || name[i] == 'w' || name[i] == 'r' || name[i] == 't' || name[i] == 'p' || name[i] == 's'
                || name[i] == 'd' || name[i] == 'f' || name[i] == 'm' || name[i] == 'g' || name[i] == 'h' || name[i] == 'j'
                || name[i] == 'k' || name[i] == 'l' || name[i] == 'z' || name[i] == 'x' || name[i] == 'c' || name[i] == 'v'
                || name[i] == 'b' || name[i] == 'n')
            {
                vowels++;
            }
            else
            {
                if (vowels > 3) { return false; }
                vowels = 0;
            }
        }
        if (vowels > 3) { return false; }


        // Bad vowelgroup rule
        vowels = 0;
        for (int i = 0; i < name.Length; i++)
        {
            // Runs made only of n and e that are longer than three fail; for example, "Nenel"
            // starts with the four-letter run "nene".
            if (name[i] == 'n' || name[i] == 'e')
            {
                vowels++;
            }
            else
            {
                if (vowels > 3) { return false; }
                vowels = 0;
            }
        }
        if (vowels > 3) { return false; }

        // Banned endings rule
        foreach (string endStr in bannedEndStrings)
        {
            if (name.EndsWith(endStr))
            {
                return false;
            }
        }

        foreach (string startStr in bannedStartStrings)
        {
            if (name.StartsWith(startStr))
            {
                return false;
            }
        }

        // Rejects "mc" and three-letter names starting with it, which also guarantees GetName a
        // third character to uppercase.
        if (name.StartsWith("mc") && (name.Length <= 3))
        {
            return false;
        }

        // Banned substrings rule
        for (int i = 0; i < name.Length; i++)
        {
            foreach (string substr in bannedStrings)
            {
                // Skips a banned string that would run past the end of the name from position i,
                // which keeps name[i + j] in range.
                if (substr.Length > name.Length - i)
                {
                    continue;
                }
                bool matchFound = true;

                for (int j = 0; j < substr.Length; j++)
                {
                    if (name[i + j] != substr[j])
                    {
                        matchFound = false;
                        break;
                    }
                }
                if (matchFound)
                {
                    return false;
                }
            }
            // Profanities are checked at the same start position, so the scan stops at the first
            // position where either list matches.
            foreach (string substr in bannedProfanities)
            {
                if (substr.Length > name.Length - i)
                {
                    continue;
                }
                bool matchFound = true;

                for (int j = 0; j < substr.Length; j++)
                {
                    if (name[i + j] != substr[j])
                    {
                        matchFound = false;
                        break;
                    }
                }
                if (matchFound)
                {
                    return false;
                }
            }
            
        }
        return true;
    }

    public void Update()
    {
    }
}
