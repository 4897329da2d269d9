/*
 * Reformats assembler source files, either in place or into a separate output file. Main chooses
 * the files from the command line, and ProcessSingleFile reads each one into a list of lines and
 * runs a fixed series of passes over that one shared list. Most passes first mask quoted strings
 * with 'x' and strip the trailing comment, so keywords are only found in code. Masking keeps the
 * length and comments are only cut from the end, so match positions in the masked copy index
 * straight into the real line. The passes run in order: optional label splitting, size suffixes,
 * label colons, lowercasing, re-indenting, then operand, grouped-keyword and comment alignment,
 * each measuring columns on text the earlier ones have settled. A hash of the result, the
 * arguments and the assembly version is appended as a last comment line, and a file whose stored
 * hash still matches its content is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using CommandLine;
using System.Threading.Tasks;

namespace Shallow
{
    /// <summary>
    /// All state is static: the compiled patterns below are built once and shared by every pass
    /// and, in multithreaded mode, by every file.
    /// </summary>
    class Shallow
    {

        /// <summary>
        /// IgnorePatternWhitespace makes the engine ignore unescaped spaces in every pattern below,
        /// so those spaces are only for reading; a real space has to be matched with \s.
        /// </summary>
        static RegexOptions regexOptions = RegexOptions.IgnorePatternWhitespace;

        /// <summary>
        /// A line whose first character is '*' is a whole-line comment; the same pattern also marks
        /// the end of an alignment group.
        /// </summary>
        static string commentStarString = @"^\* .* $";
        /// <summary>
        /// With whitespace ignored this is ";.*$": everything from the first semicolon to the end
        /// of the line. Callers mask quoted strings first, so a semicolon inside quotes does not
        /// start a comment.
        /// </summary>
        static string commentSemicolonString = @"; .* $";
        /// <summary>
        /// Double- or single-quoted text on one line, where a backslash escapes the next character,
        /// so an escaped quote does not end the string.
        /// </summary>
        static string stringString = @" "" (?: [^""\r\n\\] | \\.)* """ + @"|" + @"' (?: [^'\r\n\\] | \\.)* '";

        /// <summary>
        /// Both alternatives run to the end of the line, so removing a match only cuts a tail and
        /// leaves every earlier character at its original index.
        /// </summary>
        static Regex regexComment = new Regex(commentSemicolonString + @"  |  " + commentStarString, regexOptions);
        static Regex regexString = new Regex(stringString, regexOptions);

        static Regex regexWhiteSpaceAtBeginningOfLine = new Regex(@"^\s+", regexOptions);

        /// <summary>
        /// The lookbehind needs whitespace or a colon before the word, so a column-0 name is never
        /// taken as a keyword. else and elseif are also in regexEndIndent: ReIndent drops a level
        /// before such a line and adds one after it, so they line up with their IF.
        /// </summary>
        static Regex regexBeginIndent = new Regex(@"(?<= (?: \s | \:))(?i)\b(?:else|elseif|macro|rept|IF|IF1|IF2|IFB|IFC|IFD|IFEQ|IFGE|IFGT|IFLE|IFLT|IFNB|IFNC|IFND|IFNE)\b", regexOptions); //if, else, etc
        static Regex regexEndIndent = new Regex(@"(?<= (?: \s | \:))(?i)\b(?:else|elseif|endif|endc|endm|endr)\b", regexOptions); //endif, endm, etc


        /// <summary>
        /// An optional size suffix such as ".l" is part of the match, so Match.Length covers
        /// "move.l" as a whole; the last alternative accepts a bare keyword only when no dot
        /// follows it.
        /// </summary>
        static Regex regexOpcodes = new Regex(@"(?<= (?: \s | \:))(?i)\b(?:abcd|add|adda|addi|addq|addx|and|andi|asl|asr|bcc|bcs|beq|bge|bgt|bhi|bhs|ble|blk|blo|bls|blt|bmi|bne|bpl|bvc|bvs|bf|bt|bchg|bclr|bra|bset|bsr|btst|bkpt|chk|clr|cmp|cmpa|cmpi|cmpm|dbcc|dbcs|dbeq|dbge|dbgt|dbhi|dbhs|dble|dblk|dblo|dbls|dblt|dbmi|dbne|dbpl|dbvc|dbvs|dbf|dbt|dbra|divs|divsl|divu|divul|eor|eori|exg|ext|illegal|jmp|jsr|lea|link|lsl|lsr|move|movea|movec|movem|movep|moveq|muls|mulu|nbcd|neg|negx|nop|not|or|ori|pea|reset|rol|ror|roxl|roxr|rte|rtr|rts|sbcd|scc|scs|seq|sge|sgt|shi|sle|sls|slt|smi|sne|spl|svc|svs|sf|st|stop|sub|suba|subi|subq|subx|swap|tas|trap|trapv|tst|unlk)\b\b(?:.b|.s|.w|.l|(?!\.))\b", regexOptions);

        /// <summary>
        /// Data keywords are matched the same way as opcodes, so InsertNewlineAfterLabels and
        /// AlignParameters treat them alike.
        /// </summary>
        static Regex regexDataKeywords = new Regex(@"(?<= (?: \s | \:))(?i)\b(?:dc|dcb|ds|blk)\b\b(?:.b|.s|.w|.l|(?!\.))\b", regexOptions);

        /// <summary>
        /// Keywords in this string also drive the group alignment passes through
        /// regexGroupAlignKeywords; the next string's keywords are only lowercased.
        /// </summary>
        static string groupAlignKeywordsString = @"(?<= (?: \s | \:))(?i)\b(?:rs|rsreset|rsset|so|setso|clrso|equ|equr|set)\b\b(?:.b|.s|.w|.l|(?!\.))\b";
        static string nonGroupAlignKeywordsString = @"(?<= (?: \s | \:))(?i)\b(?:reg|xref|xdef|cnop|align|even|odd|opt)\b\b(?:.b|.s|.w|.l|(?!\.))\b";
        static Regex regexOtherKeywords = new Regex(groupAlignKeywordsString + "|" +  nonGroupAlignKeywordsString, regexOptions);

        /// <summary>
        /// (?&lt;!^) keeps a match off the first column, where a label would sit.
        /// </summary>
        static Regex regexSizeKeywords = new Regex(@"(?<!^) (?i) \b(?: .b | .s | .w | .l )\b", regexOptions);

        /// <summary>
        /// Registers are lowercased anywhere except at the very start of a line, and a size suffix
        /// after a register is included in the match.
        /// </summary>
        static Regex regexRegisters = new Regex(@"(?<!^) (?i) \b(?: d[0-7] | a[0-7] | USP | SSP | PC | sp )\b \b(?: .b | .s | .w | .l | (?!\.))\b", regexOptions);

        /// <summary>
        /// Directive names are matched only after whitespace or a colon, like the opcodes; they are
        /// lowercased but never split or aligned.
        /// </summary>
        static Regex regexPreprocessor = new Regex(@"(?<= (?: \s | \:)) (?i) \b(?:  incdir | incbin | include | section | fail | org | rorg | offset | print | printt | printv | code | code_c | data | data_c | bss | bss_c | machine )\b", regexOptions);

        /// <summary>
        /// Finds the first operand character after a keyword in the alignment passes.
        /// </summary>
        static Regex regexNonWhitespaceCharacter = new Regex(@"\S", regexOptions);
        /// <summary>
        /// Any '=' in the code part of a line makes SetLabelEndingCharacter drop that line's label
        /// colon, whatever addColon says.
        /// </summary>
        static Regex regexAlwaysRemoveColonForThese = new Regex(@"\=", regexOptions);

        /// <summary>
        /// Only these keywords get a size appended, and only when no dot follows; "move d0,d1"
        /// matches "move" while "move.l d0,d1" does not match.
        /// </summary>
        static Regex regexKeywordsMissingSize = new Regex(@"(?<= (?: \s | \:))(?i)\b(?:add|adda|addi|addq|addx|and|andi|asl|asr|clr|cmp|cmpa|cmpi|cmpm|eor|eori|ext|lsl|lsr|move|movea|movem|movep|neg|negx|not|or|ori|rol|ror|roxl|roxr|sub|suba|subi|subq|subx|tst|rs|so|dc|dcb|ds|blk)\b\b(?!\.)\b", regexOptions);
        /// <summary>
        /// The suffix AddSizeToOpcodesAndKeyword inserts.
        /// </summary>
        static string sizeString = ".w";

        /// <summary>
        /// A label starts the line, as "\@" plus name characters or as a letter, underscore or
        /// backslash plus name characters. It ends with a colon, at end of line, or just before a
        /// non-word character, which the lookahead leaves unconsumed. So the match length is where
        /// the label, with any colon, ends.
        /// </summary>
        static string regexStringLabel = @"^(?:  \\@[0-9a-zA-Z_\\]+  |  [a-zA-Z_\\] [0-9a-zA-Z_\\@]*  )   (?:  \:  |  $  |  (?= \W)  )";
        /// <summary>
        /// The same rule for local labels, which begin with a dot.
        /// </summary>
        static string regexStringLocalLabel = @"^(?:  \.\\@[0-9a-zA-Z_\\]+  |  \.[0-9a-zA-Z_\\@]+  )   (?:  \:  |  $  |  (?= \W)  )";
        
        static Regex regexLabelAtBeginningOfLine = new Regex(regexStringLabel, regexOptions);
        static Regex regexLocalLabelAtBeginningOfLine = new Regex(regexStringLocalLabel, regexOptions);
        /// <summary>
        /// Global or local label; ReIndent uses it to find how much of a line the label takes.
        /// </summary>
        static Regex regexLabelAndLocalLabel = new Regex(regexStringLabel + " | " + regexStringLocalLabel, regexOptions);

        /// <summary>
        /// A lookbehind for any position preceded by a line-start label and optional whitespace;
        /// .NET allows this variable-length lookbehind.
        /// </summary>
        static string regexStringLookbehindForLabel = @"(?<= (?:" + regexStringLabel + " | " + regexStringLocalLabel + @") \s*)";

        static string equalKeywordString = regexStringLookbehindForLabel + @"\=";
        /// <summary>
        /// Matches an '=' directly after a label, as in "count = 3"; ReIndent gives such lines no
        /// indent.
        /// </summary>
        static Regex regexEqualKeyword = new Regex(equalKeywordString, regexOptions);

        /// <summary>
        /// Keywords whose start column AlignGroupedKeywords lines up.
        /// </summary>
        static Regex regexGroupAlignKeywords = new Regex(groupAlignKeywordsString, regexOptions);
        /// <summary>
        /// For AlignGroupedParameters an '=' after a label counts as a keyword, so "count = 3" and
        /// "size equ 4" in one group get their values aligned.
        /// </summary>
        static Regex regexGroupAlignParameterKeywords = new Regex(equalKeywordString + " | " + groupAlignKeywordsString, regexOptions);

        /// <summary>
        /// Group boundaries for the alignment passes are '*' comment lines; every other line, blank
        /// ones included, extends the current group.
        /// </summary>
        static Regex regexGroupSeparator = new Regex(commentStarString, regexOptions);

        /// <summary>
        /// A list file names one file per line, and each is rewritten in place. Otherwise a single
        /// input goes to the output file, or back into itself when none is given. Returns 0 after
        /// processing and 1 when options are missing or no file is named.
        /// </summary>
        static int Main(string[] args)
        {
            var options = Parser.Default.ParseArguments<Options>(args).Value;

            if (options != null)
            {
                if (options.Verbose)
                {
                    Console.WriteLine("Shallow");
                }

                if (options.ListFile != null)
                {
                    string[] fileContents = File.ReadAllLines(options.ListFile);

                    // Orders by file size, largest first, which hands the longest files to
                    // Parallel.ForEach first. The query is lazy: FileInfo is read only when the
                    // parallel branch enumerates it, and the sequential branch never does.
                    var queuedFiles = fileContents.OrderByDescending((fileName) => (new FileInfo(fileName)).Length);

                    if (options.MultiThreaded == false)
                    {
                        // Sequential mode keeps the order the list file gives.
                        foreach (string file in fileContents)
                        {
                            // Input and output are the same path, so each listed file is
                            // overwritten.
                            ProcessSingleFile(options, args, file, file);
                        }
                    }
                    else
                    {
                        // Files run concurrently. They share the static Regex objects and the
                        // options, while each call works on its own list of lines.
                        Parallel.ForEach(queuedFiles, (fileName) => { ProcessSingleFile(options, args, fileName, fileName); });
                    }
                    return 0;
                }
                else if (options.InputFile != null)
                {
                    string inputFile = options.InputFile;
                    string outputFile = options.OutputFile;
                    if (outputFile == null)
                    {
                        // With no output file the input file is rewritten in place.
                        outputFile = inputFile;
                    }
                    ProcessSingleFile(options, args, inputFile, outputFile);
                    return 0;
                }
                else
                {
                    Console.WriteLine("Error: Missing input filename or list filename");
                    return 1;
                }
            }

            // Reached when argument parsing yields no options.
            return 1;
        }

        /// <summary>
        /// Builds the text to hash by joining all lines with no separator, then every command-line
        /// argument, then the running assembly's version. A change of options or tool version
        /// therefore gives a different hash and makes the file be formatted again. The MD5 digest
        /// is returned as a string of decimal byte values.
        /// </summary>
        static string CalcChecksum(List<string> lines, string[] args)
        {
            string strContents = "";
            foreach (var line in lines)
            {
                strContents = strContents + line;
            }

            //include whatever options that affect formatting.
            foreach (string arg in args)
            {
                strContents = strContents + arg;
            }
            // Including the version means files formatted by another build are processed again.
            string executedVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            strContents = strContents + executedVersion;

            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // The ASCII bytes of the joined text are what get hashed.
            byte[] bytesToHash = Encoding.ASCII.GetBytes(strContents);
            byte[] hash = md5.ComputeHash(bytesToHash);
            string strHash = "";
            foreach (byte byteHash in hash)
            {
                // Each byte is appended as its decimal number with no padding or separator; bytes
                // 7, 200 and 15 give "720015".
                strHash = strHash + byteHash;
            }

            return strHash;
        }

        /// <summary>
        /// Reads one file and skips it if its trailing hash line matches the rest of its content.
        /// Otherwise it runs the formatting passes on one shared list of lines and writes the
        /// result out. Later passes depend on earlier ones: lines split by InsertNewlineAfterLabels
        /// are then indented by ReIndent, colons set before ReIndent decide whether a space follows
        /// a label, and comments are aligned last, after every operand has moved.
        /// </summary>
        static void ProcessSingleFile(Options options, string[] args, string inputFile, string outputFile)
        {
            // The combined paths are only printed in verbose messages. Reading and writing use the
            // names as given, which resolve against the same current directory.
            var currentDirectory = Directory.GetCurrentDirectory();
            var inPath = Path.Combine(currentDirectory, inputFile);
            var outPath = Path.Combine(currentDirectory, outputFile);

            if (options.Verbose)
            {
                Console.WriteLine("Reading from " + inPath);
            }

            string[] linesOriginal = File.ReadAllLines(inputFile);
            List<string> lines = new List<string>();
            lines.AddRange(linesOriginal);
           

            //Check if file has already been processed
            string checksumPrefix = ";Shallow Hash=";
            
            {
                // The hash line is recognised only as the very last line, and only with this exact
                // prefix at its start.
                if (lines.Count > 0 && lines[lines.Count - 1].Length >= checksumPrefix.Length
                 && lines[lines.Count - 1].Substring(0, checksumPrefix.Length) == checksumPrefix)
                {

                    string oldChecksum = lines[lines.Count - 1].Substring(checksumPrefix.Length);
                    // The old hash line is removed before hashing and formatting, so a file never
                    // ends up with two hash lines and the new hash covers exactly the lines above
                    // it.
                    lines.RemoveAt(lines.Count - 1); //remove checksum from the array

                    // The stored hash was taken over the final lines of an earlier run. So this
                    // hash of the current lines equals it when the file has not been edited since,
                    // and the arguments and version are the same.
                    string newChecksum = CalcChecksum(lines, args);

                    if (oldChecksum == newChecksum)
                    {
                        if (options.Verbose)
                        {
                            Console.WriteLine("File was not modified - skipped processing");
                        }
                        // Returning here leaves the file untouched, hash line included.
                        return;
                    }

                }
            }

            // Splitting needs AllowDangerousOperations as well as the absence of the Dont flag.
            // Each label kind gets two passes, one for opcodes and one for data keywords; after
            // the first split the label stands alone, so the second pass finds no keyword on that
            // line.
            if (options.DontInsertNewlineAfterLabels == false && options.AllowDangerousOperations)
            {
                InsertNewlineAfterLabels(options, lines, regexComment, regexString, regexOpcodes, regexLabelAtBeginningOfLine);
                InsertNewlineAfterLabels(options, lines, regexComment, regexString, regexDataKeywords, regexLabelAtBeginningOfLine);
            }
            if (options.DontInsertNewlineAfterLocalLabels == false && options.AllowDangerousOperations)
            {
                InsertNewlineAfterLabels(options, lines, regexComment, regexString, regexOpcodes, regexLocalLabelAtBeginningOfLine);
                InsertNewlineAfterLabels(options, lines, regexComment, regexString, regexDataKeywords, regexLocalLabelAtBeginningOfLine);
            }

            // Runs before lowercasing and alignment, so a keyword and its new suffix are
            // lowercased and measured as one match.
            if (options.DontAddSizeToOpcodesAndKeyword == false)
            {
                AddSizeToOpcodesAndKeyword(options, lines, regexComment, regexString, regexKeywordsMissingSize, sizeString);
            }

            // One method serves both colon options. It runs unless both flags are set, and only
            // the add flag picks the direction, so with just DontRemoveColonAfterLabel set it
            // still adds missing colons.
            if (options.DontAddColonAfterLabel == false || options.DontRemoveColonAfterLabel == false)
            {
                SetLabelEndingCharacter(lines, regexComment, regexString, regexLabelAtBeginningOfLine, options.DontAddColonAfterLabel == false, regexAlwaysRemoveColonForThese);
            }

            if (options.DontAddColonAfterLocalLabel == false || options.DontRemoveColonAfterLocalLabel == false)
            {
                SetLabelEndingCharacter(lines, regexComment, regexString, regexLocalLabelAtBeginningOfLine, options.DontAddColonAfterLocalLabel == false, regexAlwaysRemoveColonForThese);
            }

            if (options.DontForceLowerCaseKeywords == false)
            {
                // Each keyword class is lowercased in its own pass over all lines.
                LowerCaseKeywords(options, lines, regexComment, regexString, regexBeginIndent);
                LowerCaseKeywords(options, lines, regexComment, regexString, regexEndIndent);
                LowerCaseKeywords(options, lines, regexComment, regexString, regexOpcodes);
                LowerCaseKeywords(options, lines, regexComment, regexString, regexDataKeywords);
                LowerCaseKeywords(options, lines, regexComment, regexString, regexOtherKeywords);
                LowerCaseKeywords(options, lines, regexComment, regexString, regexSizeKeywords);
                LowerCaseKeywords(options, lines, regexComment, regexString, regexRegisters);
                LowerCaseKeywords(options, lines, regexComment, regexString, regexPreprocessor);
            }



            // ReIndent always runs, whatever the options. It rewrites each line's leading
            // whitespace, so it must come before every column-based alignment below.
            ReIndent(options, lines, regexComment, regexString, regexWhiteSpaceAtBeginningOfLine, regexBeginIndent, regexEndIndent, regexLabelAndLocalLabel, regexEqualKeyword);

            // A SpacesBeforeParameters of zero or less turns off both the per-keyword operand
            // spacing and the grouped keyword alignment; grouped operand alignment and comment
            // alignment below run regardless.
            if (options.SpacesBeforeParameters > 0)
            {
                AlignParameters(options, lines, regexComment, regexString, regexOpcodes, regexNonWhitespaceCharacter);
                AlignParameters(options, lines, regexComment, regexString, regexDataKeywords, regexNonWhitespaceCharacter);
                AlignGroupedKeywords(options, lines, regexComment, regexString, regexGroupSeparator, regexGroupAlignKeywords);
            }

            // Runs after AlignGroupedKeywords has moved the keywords, so operand columns are
            // measured from their final positions.
            AlignGroupedParameters(options, lines, regexComment, regexString, regexGroupSeparator, regexGroupAlignParameterKeywords, regexNonWhitespaceCharacter);

            // Comments are aligned last, on lines whose code part no longer changes.
            AlignComments(options, lines, regexComment, regexGroupSeparator, regexString);


            if (!options.DontSaveChecksum)
            {
                // The hash covers the final lines without the hash line itself, which matches how
                // the check at the top strips that line before hashing.
                string checksum = CalcChecksum(lines, args);
                lines.Add(checksumPrefix + checksum);
            }

            //only save if file changed
            // The file is rewritten only when the formatted lines, including any new checksum
            // line, differ from the original, or when the output goes to a different path.
            if (!linesOriginal.SequenceEqual(lines) || inputFile != outputFile)
            {
                if (options.Verbose)
                {
                    Console.WriteLine("Writing to " + outPath);
                }
                File.WriteAllLines(outputFile, lines);
             
            }
            else
            {
                if (options.Verbose)
                {
                    Console.WriteLine("File unchanged by process - skipped saving");
                }
            }
        }

        /// <summary>
        /// For each line, keyword matches are found in a copy with strings masked and the comment
        /// removed, and the same span is lowercased in the real line. The indices agree because
        /// masking keeps lengths and comment removal only cuts the tail. Lowercasing these ASCII
        /// keywords keeps the length, so later matches on the same line stay valid.
        /// </summary>
        static void LowerCaseKeywords(Options options, List<string> lines, Regex regexComment, Regex regexString, Regex regexKeywords)
        {
           
            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = RemoveCommentsAndReplaceStrings(lines[lineNumber], regexComment, regexString);

                MatchCollection matches = regexKeywords.Matches(line);
                foreach (Match m in matches)
                {
                    // Splices the lowercased match into the original line at the same position;
                    // the text on either side is copied unchanged.
                    lines[lineNumber] = (lines[lineNumber]).Substring(0,m.Index) + ( lines[lineNumber]).Substring(m.Index, m.Length).ToLower()+(lines[lineNumber]).Substring(m.Index + m.Length);
                }
            }


        }

        /// <summary>
        /// Expands each tab to the next multiple of spacesPerTab, left to right, so each tab sees
        /// the columns produced by earlier ones. With 4, "ab\tc" becomes "ab  c" (two spaces,
        /// reaching column 4), and a tab at column 4 becomes four spaces. spacesPerTab is a divisor
        /// here, so it must be nonzero.
        /// </summary>
        static string ReplaceTabsWithSpaces(string input, int spacesPerTab)
        {
            while(input.IndexOf('\t') >= 0)
            {
                int indexOfTab = input.IndexOf('\t');
                input = input.Substring(0, indexOfTab) + new string(' ', spacesPerTab - (indexOfTab % spacesPerTab)) + input.Substring(indexOfTab + 1);
            }
            return input;
        }

        /// <summary>
        /// Moves group-align keywords such as equ, set or rs so that they all start in one column
        /// within each run of lines between '*' comment lines. At a group's first line it scans
        /// ahead to the next separator and takes the largest keyword start column, with tabs
        /// expanded and rounded up to a tab stop when tabs are used. Each matching line then has
        /// the whitespace before its keyword replaced by enough tabs or spaces to reach that
        /// column, and at least one space.
        /// </summary>
        static void AlignGroupedKeywords(Options options, List<string> lines, Regex regexComment, Regex regexString, Regex regexGroupSeparator, Regex regexKeywords)
        {
            // inGroup stays true until a separator line, so the look-ahead scan runs once per
            // group and its result is reused for every line of that group.
            bool inGroup = false;
            int groupAlignment = 0;

            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = RemoveCommentsAndReplaceStrings(lines[lineNumber], regexComment, regexString);
                // Separator lines are not themselves aligned; the next line starts a fresh group.
                if (regexGroupSeparator.IsMatch(lines[lineNumber]))
                {
                    inGroup = false;
                    continue;
                }

                if (!inGroup)
                {
                    inGroup = true;
                    groupAlignment = 0;

                    //Find the longest length before where we want to align
                    for (int groupLinenumber = lineNumber; groupLinenumber < lines.Count(); groupLinenumber++)
                    {
                        string groupLine = RemoveCommentsAndReplaceStrings(lines[groupLinenumber], regexComment, regexString);
                        // Columns must be measured after tab expansion, since a tab covers a
                        // variable number of columns.
                        groupLine = ReplaceTabsWithSpaces(groupLine, options.IndentSpacesPerTab); //need to do this here as well to be accurate

                        if (regexGroupSeparator.IsMatch(lines[groupLinenumber])) //bust out at end of group
                            break;
                        if (regexKeywords.IsMatch(groupLine))
                        {
                            Match groupDataMatch = regexKeywords.Match(groupLine);

                            int groupShouldHaveParamPosition = groupDataMatch.Index;
                            if (groupShouldHaveParamPosition > groupAlignment)
                                groupAlignment = groupShouldHaveParamPosition;

                        }

                    }
                    if (options.DontUseTabs == false)
                    {
                        // Rounds up to a multiple of the tab width; with width 4, a widest start
                        // of 9 becomes 12, a column a run of tabs can reach.
                        groupAlignment = options.IndentSpacesPerTab * ((groupAlignment + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab);
                    }
                }

                if (regexKeywords.IsMatch(line))
                {
                    string patchedLine = ReplaceTabsWithSpaces(line, options.IndentSpacesPerTab);
                    if (regexKeywords.IsMatch(patchedLine))
                    {
                        Match dataMatch = regexKeywords.Match(line);
                        int currentShouldHaveParamPosition = dataMatch.Index;

                        //erase whitespace preceeding keyword
                        int currentWhiteSpaceStart = currentShouldHaveParamPosition;
                        // Steps back over the whitespace before the keyword, so the text before it
                        // is kept and only the gap is replaced.
                        while (currentWhiteSpaceStart > 0 && Char.IsWhiteSpace(line[currentWhiteSpaceStart - 1]))
                        {
                            currentWhiteSpaceStart--;
                        }
                        lines[lineNumber] = lines[lineNumber].Remove(currentWhiteSpaceStart, (currentShouldHaveParamPosition - currentWhiteSpaceStart));

                        //Alignment whitespace needed to make the parameters align
                        int alignWhiteSpace = (groupAlignment) - currentWhiteSpaceStart;
                        char insertedWhiteSpaceCharacter = options.DontUseTabs == false ? '\t' : ' ';
                        int insertedWhiteSpaceCount = alignWhiteSpace;
                        if (!options.DontUseTabs)
                        {
                            // The tab count is the gap divided by the tab width, rounded up. For
                            // text ending at column 3 and a target of 12 the gap is 9, and
                            // ceil(9/4) = 3 tabs stop at 4, 8 and 12.
                            insertedWhiteSpaceCount = (insertedWhiteSpaceCount + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab;
                        }

                        // A gap of zero or less still gets one space, so a keyword never touches
                        // the text before it.
                        string insertedWhiteSpace = " ";
                        if (insertedWhiteSpaceCount > 0)
                            insertedWhiteSpace = new string(insertedWhiteSpaceCharacter, insertedWhiteSpaceCount);

                        lines[lineNumber] = lines[lineNumber].Insert(currentWhiteSpaceStart, insertedWhiteSpace);
                    }
                }




            }
        }


        /// <summary>
        /// Lines up the operand after group-align keywords and after a label's '=', within each
        /// group between '*' comment lines. The target is the largest keyword end plus one across
        /// the group, with tabs expanded and rounded up to a tab stop when tabs are used. Each
        /// line's gap between keyword and operand is then replaced so the operand starts there; a
        /// keyword with no operand after it is left unchanged.
        /// </summary>
        static void AlignGroupedParameters(Options options, List<string> lines, Regex regexComment, Regex regexString, Regex regexGroupSeparator, Regex regexKeywords, Regex regexNonWhitespaceCharacter)
        {
            bool inGroup = false;
            int groupAlignment = 0;

            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = RemoveCommentsAndReplaceStrings(lines[lineNumber], regexComment, regexString);
                if (regexGroupSeparator.IsMatch(lines[lineNumber]))
                {
                    inGroup = false;
                    continue;
                }

                if (!inGroup)
                {
                    inGroup = true;
                    groupAlignment = 0;

                    //Find the longest length before where we want to align
                    for (int groupLinenumber = lineNumber; groupLinenumber < lines.Count(); groupLinenumber++)
                    {
                        string groupLine = RemoveCommentsAndReplaceStrings(lines[groupLinenumber], regexComment, regexString);
                        groupLine = ReplaceTabsWithSpaces(groupLine, options.IndentSpacesPerTab); //need to do this here as well to be accurate

                        if (regexGroupSeparator.IsMatch(lines[groupLinenumber])) //bust out at end of group
                            break;
                        if (regexKeywords.IsMatch(groupLine))
                        {
                            Match groupDataMatch = regexKeywords.Match(groupLine);

                            // The extra 1 reserves at least one column after the widest keyword; a
                            // keyword ending at column 10 gives 11, which rounds to 12 with tab
                            // width 4.
                            int groupShouldHaveParamPosition = groupDataMatch.Index + groupDataMatch.Length + 1;
                            if (groupShouldHaveParamPosition > groupAlignment)
                                groupAlignment = groupShouldHaveParamPosition;

                        }
                    }
                    if (options.DontUseTabs == false)
                    {
                        groupAlignment = options.IndentSpacesPerTab * ((groupAlignment + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab);
                    }

                }

                if (regexKeywords.IsMatch(line))
                {
                    string patchedLine = ReplaceTabsWithSpaces(line, options.IndentSpacesPerTab);
                    if (regexKeywords.IsMatch(patchedLine))
                    {
                        Match dataMatch = regexKeywords.Match(patchedLine);
                        // Measured on the tab-expanded line, so the gap is in display columns. A
                        // target of 12 and a keyword ending at 7 need 5 columns, which become
                        // ceil(5/4) = 2 tabs stopping at 8 and 12.
                        int currentWhiteSpaceNeeded = groupAlignment - (dataMatch.Index + dataMatch.Length);

                        Match keywordMatch = regexKeywords.Match(line);
                        // The operand is looked for after the keyword in the comment-free copy, so
                        // a keyword followed only by a comment counts as having no operand.
                        if (regexNonWhitespaceCharacter.IsMatch(line, keywordMatch.Index + keywordMatch.Length))
                        {
                            Match paramMatch = regexNonWhitespaceCharacter.Match(line, keywordMatch.Index + keywordMatch.Length);
                            int currentWhiteSpaceStart = (keywordMatch.Index + keywordMatch.Length);

                            // Positions from the masked copy index the real line directly, because
                            // masking keeps lengths and the comment only follows the operand.
                            lines[lineNumber] = lines[lineNumber].Remove(currentWhiteSpaceStart, (paramMatch.Index - currentWhiteSpaceStart));
                            char insertedWhiteSpaceCharacter = options.DontUseTabs == false ? '\t' : ' ';

                            int insertedWhiteSpaceCount = currentWhiteSpaceNeeded;
                            if (options.DontUseTabs == false)
                            {
                                insertedWhiteSpaceCount = (insertedWhiteSpaceCount + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab;
                            }

                            string insertedWhiteSpace = " ";
                            if (insertedWhiteSpaceCount > 0)
                                insertedWhiteSpace = new string(insertedWhiteSpaceCharacter, insertedWhiteSpaceCount);

                            lines[lineNumber] = lines[lineNumber].Insert(currentWhiteSpaceStart, (insertedWhiteSpace));
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Places the operand of each opcode or data keyword a fixed distance after the keyword:
        /// SpacesBeforeParameters minus the keyword's length (suffix included), as spaces or as
        /// tabs rounded up. With the default 8, "move.l" (6 characters) gets 2 spaces, or ceil(2/4)
        /// = 1 tab at width 4. A keyword of 8 or more characters gets a single space. Only the
        /// first keyword on a line is handled, and a keyword with nothing after it is left alone.
        /// </summary>
        static void AlignParameters(Options options, List<string> lines, Regex regexComment, Regex regexString, Regex regexKeywords, Regex regexNonWhitespaceCharacter)
        {
            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = RemoveCommentsAndReplaceStrings(lines[lineNumber], regexComment, regexString);


                if (regexKeywords.IsMatch(line))
                {
                    Match keywordMatch = regexKeywords.Match(line);
                    if (regexNonWhitespaceCharacter.IsMatch(line, keywordMatch.Index + keywordMatch.Length))
                    {
                        Match paramMatch = regexNonWhitespaceCharacter.Match(line, keywordMatch.Index + keywordMatch.Length);
                        int currentWhiteSpaceStart = (keywordMatch.Index + keywordMatch.Length);

                        // Removes the existing gap up to the first operand character; the masked
                        // copy's indices are valid in the real line, since masking keeps lengths
                        // and the comment only follows.
                        lines[lineNumber] = lines[lineNumber].Remove(currentWhiteSpaceStart, (paramMatch.Index - currentWhiteSpaceStart));
                        char insertedWhiteSpaceCharacter = options.DontUseTabs == false ? '\t' : ' ';
                        int insertedWhiteSpaceCount = options.SpacesBeforeParameters - keywordMatch.Length;

                        if (options.DontUseTabs == false)
                        {
                            insertedWhiteSpaceCount = (insertedWhiteSpaceCount + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab;
                        }

                        string insertedWhiteSpace = " ";
                        if (insertedWhiteSpaceCount > 0)
                            insertedWhiteSpace = new string(insertedWhiteSpaceCharacter, insertedWhiteSpaceCount);

                        lines[lineNumber] = lines[lineNumber].Insert(currentWhiteSpaceStart, (insertedWhiteSpace));
                    }
                }
            }
        }

        /// <summary>
        /// Aligns trailing comments to one column within each group of lines between '*' comment
        /// lines. That column is the largest existing comment start in the group, with tabs
        /// expanded and rounded up to a tab stop when tabs are used. Strings are masked but
        /// comments kept, so a semicolon in quotes is not taken for a comment. Comments at column 0
        /// are whole-line comments: they keep their place and do not count towards the column.
        /// </summary>
        static void AlignComments(Options options, List<string> lines, Regex regexComment, Regex regexGroupSeparator, Regex regexString)
        {
            bool inGroup = false;
            int groupAlignment = 0;
            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = ReplaceStringWithX(lines[lineNumber], regexString);
                if (regexGroupSeparator.IsMatch(lines[lineNumber]))
                {
                    inGroup = false;
                    continue;
                }

                if (!inGroup)
                {
                    inGroup = true;
                    groupAlignment = 0;

                    //Find the longest length before where we want to align
                    for (int groupLinenumber = lineNumber; groupLinenumber < lines.Count(); groupLinenumber++)
                    {
                        string groupLine = ReplaceStringWithX(lines[groupLinenumber], regexString);
                        groupLine = ReplaceTabsWithSpaces(groupLine, options.IndentSpacesPerTab); //need to do this here as well to be accurate

                        if (regexGroupSeparator.IsMatch(lines[groupLinenumber])) //bust out at end of group
                            break;
                        if (regexComment.IsMatch(groupLine))
                        {
                            Match groupCommentMatch = regexComment.Match(groupLine);

                            if (groupCommentMatch.Index > 0)//ignore comments that are on its own line
                            {
                                int groupShouldHaveParamPosition = groupCommentMatch.Index;
                                if (groupShouldHaveParamPosition > groupAlignment)
                                    groupAlignment = groupShouldHaveParamPosition;
                            }

                        }
                    }
                    if (options.DontUseTabs == false)
                    {
                        groupAlignment = options.IndentSpacesPerTab * ((groupAlignment + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab);
                    }

                }

                if (regexComment.IsMatch(line))
                {
                    
                    string patchedLine = ReplaceTabsWithSpaces(line, options.IndentSpacesPerTab);
                    if (regexComment.IsMatch(patchedLine))
                    {
                        Match commentMatch = regexComment.Match(patchedLine);

                        if (commentMatch.Index > 0) //ignore comments that are on its own line
                        {
                            int currentCommentPosition = commentMatch.Index;
                            // Backs over the whitespace before the comment to find where the code
                            // ends, so the gap is recomputed from the code rather than from the
                            // comment's current place. Code ending at column 14 with a target of
                            // 24 needs 10 columns, which is 3 tabs at width 4.
                            while (currentCommentPosition > 0 && Char.IsWhiteSpace(patchedLine[currentCommentPosition - 1]))
                            {
                                currentCommentPosition--;
                            }
                            int currentWhiteSpaceNeeded = groupAlignment - currentCommentPosition;

                            // The comment is found again in the real line, whose indices differ
                            // from the tab-expanded copy when tabs come before the comment, and
                            // the old gap is removed there.
                            Match realCommentMatch = regexComment.Match(line);
                            int currentWhiteSpaceStart = realCommentMatch.Index;
                            while (currentWhiteSpaceStart > 0 && Char.IsWhiteSpace(line[currentWhiteSpaceStart - 1]))
                            {
                                currentWhiteSpaceStart--;
                            }

                            lines[lineNumber] = lines[lineNumber].Remove(currentWhiteSpaceStart, (realCommentMatch.Index - currentWhiteSpaceStart));
                            char insertedWhiteSpaceCharacter = options.DontUseTabs == false ? '\t' : ' ';

                            int insertedWhiteSpaceCount = currentWhiteSpaceNeeded;
                            if (options.DontUseTabs == false)
                            {
                                insertedWhiteSpaceCount = (insertedWhiteSpaceCount + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab;
                            }

                            string insertedWhiteSpace = " ";
                            if (insertedWhiteSpaceCount > 0)
                                insertedWhiteSpace = new string(insertedWhiteSpaceCharacter, insertedWhiteSpaceCount);

                            lines[lineNumber] = lines[lineNumber].Insert(currentWhiteSpaceStart, (insertedWhiteSpace));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Rewrites each line's leading whitespace to its nesting depth, counted in indent steps
        /// from MinimumIndent. Begin keywords such as IF, macro or rept add a step after their
        /// line; end keywords remove one before theirs, never going below MinimumIndent. A labelled
        /// line keeps its label at column 0 and gets only the whitespace still needed to reach the
        /// indent column. A line with neither label nor leading whitespace is left as it is.
        /// </summary>
        static void ReIndent(Options options, List<string> lines, Regex regexComment, Regex regexString, Regex regexWhiteSpaceAtBeginningOfLine, Regex regexBeginIndent, Regex regexEndIndent, Regex regexLabel, Regex regexEqualKeyword)
        {
            int currentIndent = options.MinimumIndent;

            // Iterates over a snapshot paired with 1-based numbers, hence lineNumber - 1 below.
            // Writes go into the live list at the same index, which stays correct because no line
            // is added or removed here.
            foreach (var linefull in lines.ToList().Zip(Enumerable.Range(1, lines.Count()).ToList(), Tuple.Create))
            {
                string line = linefull.Item1;
                int lineNumber = linefull.Item2;

                line = RemoveCommentsAndReplaceStrings(line, regexComment, regexString);

                // An end keyword takes effect before the line is indented, so endif sits at the
                // level of its IF.
                if (regexEndIndent.IsMatch(line))
                {
                    if (currentIndent > options.MinimumIndent)
                        currentIndent--;
                }

                //insert the appropriate whitespace.
                char whiteSpaceChar = options.DontUseTabs == false ? '\t' : ' ';
                int indentSpacesPerTab = options.IndentSpacesPerTab;

                //if it had a label at the beginning of the line, don't include that in the whitespace calculation
                int labelWhitespaceLength = 0;
                // The label is found on the real line; the match always starts at 0, so its end is
                // the label length including any colon.
                if (regexLabel.IsMatch(lines[lineNumber - 1]))
                {
                    Match labelMatch = regexLabel.Match(lines[lineNumber - 1]);
                    labelWhitespaceLength = labelMatch.Index + labelMatch.Length;
                }

                // The indent column minus the label's width is what remains to fill. At indent 1
                // and tab width 4, label "lp" gives 4 - 2 = 2, which rounds up to one tab landing
                // on column 4, while "loop:" gives -1 and no tab at all.
                int whiteSpaceCountRaw = (currentIndent * indentSpacesPerTab) - labelWhitespaceLength;

                int requiredWhiteSpace = 0;
                if (options.DontUseTabs == false)
                {
                    requiredWhiteSpace = (whiteSpaceCountRaw + (options.IndentSpacesPerTab - 1)) / options.IndentSpacesPerTab;
                }
                else
                {
                    requiredWhiteSpace = whiteSpaceCountRaw;
                }

                //No indent after a label followed by "="
                if (regexEqualKeyword.IsMatch(lines[lineNumber - 1]))
                {
                    // Zero here sends the line to the one-space-or-nothing rule below, so "count =
                    // 3" ends up as "count = 3" or "count= 3" depending on
                    // IndentRequireOneSpaceAfterLabel.
                    requiredWhiteSpace = 0;
                }


                // The text after the label, or the whole line when there is none.
                string lineAfterLabel = lines[lineNumber - 1].Substring(labelWhitespaceLength);

                //trim off leading whitespace
                bool hadLeadingWhitespace = false;
                // Any existing indentation is dropped and rebuilt from the computed depth.
                if (regexWhiteSpaceAtBeginningOfLine.IsMatch(lineAfterLabel))
                {
                    lineAfterLabel = regexWhiteSpaceAtBeginningOfLine.Replace(lineAfterLabel, "");
                    hadLeadingWhitespace = true;
                }


                // The fallback when the label already reaches or passes the indent column: one
                // space, unless the rules below allow none.
                string whiteSpaceToInsertBeforeIndent = " ";

                if (options.IndentRequireOneSpaceAfterLabel == false)
                {
                    //if there is a colon directly after the label, then don't insert whitespace
                    if (labelWhitespaceLength > 0 && lines[lineNumber - 1][labelWhitespaceLength - 1] == ':')
                    {
                        // The colon already separates the label from what follows.
                        whiteSpaceToInsertBeforeIndent = "";
                    }
                    else
                    {
                        // only keep a separating space when the rest of the line starts like a name
                        Regex regexNameAtBeginningOfLine = new Regex(@"^[0-9a-zA-Z_\\]");
                        // Without a space, a following name would run into the label and be read
                        // as part of it; punctuation such as '=' can follow directly.
                        if (!regexNameAtBeginningOfLine.IsMatch(lineAfterLabel))
                        {
                            whiteSpaceToInsertBeforeIndent = "";
                        }
                    }
                }

                // Builds requiredWhiteSpace copies of the tab or space character.
                if (requiredWhiteSpace > 0)
                    whiteSpaceToInsertBeforeIndent = whiteSpaceChar + String.Concat(Enumerable.Repeat(whiteSpaceChar, requiredWhiteSpace - 1));

                // Whitespace is added only after a label or where the line was already indented.
                // So column-0 lines such as '*' comments and empty lines stay as they are, while a
                // whitespace-only line becomes just the indentation.
                if(labelWhitespaceLength > 0 || hadLeadingWhitespace)
                    lineAfterLabel = whiteSpaceToInsertBeforeIndent + lineAfterLabel;
                lines[lineNumber - 1] = lines[lineNumber - 1].Substring(0, labelWhitespaceLength) + lineAfterLabel;


                // A begin keyword raises the depth only for the lines after it.
                if (regexBeginIndent.IsMatch(line))
                {
                    currentIndent++;
                }
            }
        }

        /// <summary>
        /// Masking comes first so that a semicolon inside quotes is not treated as the start of a
        /// comment.
        /// </summary>
        static string RemoveCommentsAndReplaceStrings(string line, Regex regexComment, Regex regexString)
        {
            return RemoveComments(ReplaceStringWithX(line, regexString), regexComment);
        }

        static string RemoveComments(string line, Regex regexComment)
        {

            return regexComment.Replace(line, String.Empty);
        }

        /// <summary>
        /// Overwrites every quoted string, quotes included, with the same number of 'x' characters.
        /// Keywords, semicolons and '=' inside strings are hidden from the other regexes while the
        /// line keeps its length and columns. The matches are collected on the original line and
        /// stay valid because each replacement keeps the length.
        /// </summary>
        static string ReplaceStringWithX(string line, Regex regexString)
        {
            MatchCollection matches = regexString.Matches(line);
            foreach (Match m in matches)
            {
                line = line.Remove(m.Index, m.Length);
                line = line.Insert(m.Index, new string('x', m.Length));
            }

            return line;
        }

        /// <summary>
        /// Appends sizeString to a size-less opcode or keyword, so "move d0,d1" becomes "move.w
        /// d0,d1". The test runs on the masked, comment-free copy, but the insert position comes
        /// from the first match in the real line, and only one keyword per line is changed.
        /// </summary>
        static void AddSizeToOpcodesAndKeyword(Options options, List<string> lines, Regex regexComment, Regex regexString, Regex regexKeywordsMissingSize, string sizeString)
        {

            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = RemoveCommentsAndReplaceStrings(lines[lineNumber], regexComment, regexString);


                if (regexKeywordsMissingSize.IsMatch(line))
                {
                    Match dataMatch = regexKeywordsMissingSize.Match(lines[lineNumber]);

                    lines[lineNumber] = lines[lineNumber].Substring(0, dataMatch.Index + dataMatch.Length) + sizeString + lines[lineNumber].Substring(dataMatch.Index + dataMatch.Length);
                    if (options.Verbose)
                    {
                        // Reports the 1-based line number.
                        Console.WriteLine("added size to keyword on line " + (lineNumber + 1) + ": " + lines[lineNumber]);
                    }

                }


            }
        }
        /// <summary>
        /// Adds or removes the colon after a label at the start of each line, following addColon,
        /// except that a line whose code contains '=' always loses it: "count: = 3" becomes "count
        /// = 3". The label match starts at 0, so its length is the insert or remove position.
        /// "start move" has a label of length 5, ending before the space, and becomes "start:
        /// move".
        /// </summary>
        static void SetLabelEndingCharacter(List<string> lines, Regex regexComment, Regex regexString, Regex regexLabel, bool addColon, Regex regexAlwaysRemoveColonForThese)
        {
            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = RemoveCommentsAndReplaceStrings(lines[lineNumber], regexComment, regexString);
                bool thisLineAddColonForLabels = addColon;
                if (regexAlwaysRemoveColonForThese.IsMatch(line))
                {
                    thisLineAddColonForLabels = false;
                }

                if (regexLabel.IsMatch(line))
                {
                    Match labelMatch = regexLabel.Match(lines[lineNumber]);

                    if (labelMatch.Length > 0 && lines[lineNumber][labelMatch.Length - 1] == ':')
                    {
                        if (thisLineAddColonForLabels != true)
                        {
                            lines[lineNumber] = lines[lineNumber].Remove(labelMatch.Length - 1, 1);
                        }

                    }
                    else if (thisLineAddColonForLabels == true)
                    {
                        lines[lineNumber] = lines[lineNumber].Insert(labelMatch.Length, ":");
                    }

                }
            }
        }


        /// <summary>
        /// Splits a line that starts with a label and also contains one of the given keywords into
        /// the label alone and a new next line holding the rest. "loop: move.l d0,d1" becomes
        /// "loop:" and "  move.l d0,d1". The added leading space stops the new line from being read
        /// as a label, and ReIndent later replaces that whitespace.
        /// </summary>
        static void InsertNewlineAfterLabels(Options options, List<string> lines, Regex regexComment, Regex regexString, Regex regexKeywords, Regex regexLabel)
        {

            for (int lineNumber = 0; lineNumber < lines.Count(); lineNumber++)
            {
                string line = RemoveCommentsAndReplaceStrings(lines[lineNumber], regexComment, regexString);

                if (regexKeywords.IsMatch(line) && regexLabel.IsMatch(line))
                {
                    if (options.Verbose)
                    {
                        Console.WriteLine("Inserting Newline in line " + (lineNumber + 1) + ": " + lines[lineNumber]);
                    }

                    
                    Match labelMatch = regexLabel.Match(lines[lineNumber]);

                    // Everything after the label, any comment included, moves to the new line.
                    lines.Insert(lineNumber + 1, " " + lines[lineNumber].Substring(labelMatch.Index + labelMatch.Length));
                    lines[lineNumber] = lines[lineNumber].Substring(0, labelMatch.Index + labelMatch.Length);

                    // Skips the inserted line, which starts with a space and so cannot match a
                    // label.
                    lineNumber++;
                }


            }
        }


        /// <summary>
        /// Command-line options bound by the CommandLine parser from the attributes below. The Dont
        /// flags are off by default, so most formatting steps run unless their flag is given.
        /// </summary>
        class Options
        {
            [Option('l', "ListFile", HelpText = "file containg a list of files")]
            public string ListFile { get; set; }

            [Option('i', "inputFile", HelpText = "Input file.")]
            public string InputFile { get; set; }

            [Option('o', "outputFile", HelpText = "Output file.")]
            public string OutputFile { get; set; }


            /// <summary>
            /// This is both the tab width used to measure columns and the size of one indent step.
            /// It is a divisor in every tab rounding, so it must not be zero.
            /// </summary>
            [Option("IndentSpacesPerTab", Default = 4)]
            public int IndentSpacesPerTab { get; set; }

            /// <summary>
            /// Switches all inserted whitespace from tabs to spaces; with spaces the computed
            /// counts are used as they are, without rounding to tab stops.
            /// </summary>
            [Option("DontUseTabs")]
            public bool DontUseTabs { get; set; }

            [Option("DontForceLowerCaseKeywords")]
            public bool DontForceLowerCaseKeywords { get; set; }



            /// <summary>
            /// Used by AlignParameters as the distance from a keyword's start to its operand; zero
            /// or less disables that pass and AlignGroupedKeywords.
            /// </summary>
            [Option("SpacesBeforeParameters", Default = 8)]
            public int SpacesBeforeParameters { get; set; }

            /// <summary>
            /// This is both the starting depth and the lowest depth ReIndent allows; with the
            /// default 1, top-level code gets one indent step.
            /// </summary>
            [Option("MinimumIndent", Default = 1)]
            public int MinimumIndent { get; set; }

            /// <summary>
            /// When set, a label that reaches past the indent column is always followed by one
            /// space, even after a colon or before punctuation.
            /// </summary>
            [Option("IndentRequireOneSpaceAfterLabel", Default = false)]
            public bool IndentRequireOneSpaceAfterLabel { get; set; }



            /// <summary>
            /// Only writing is skipped; an existing hash line at the end is still checked and
            /// removed.
            /// </summary>
            [Option("DontSaveChecksum", HelpText ="Don't save a checksum at the end of each file to speed up subsequent passes on unmodified files.")]
            public bool DontSaveChecksum { get; set; }



            [Option('v', "Verbose", Default = false,
              HelpText = "Prints all messages to standard output.")]
            public bool Verbose { get; set; }




            [Option("DontInsertNewlineAfterLabels")]
            public bool DontInsertNewlineAfterLabels { get; set; }

            /// <summary>
            /// Only used with a list file; files are then processed in parallel, largest first.
            /// </summary>
            [Option("MultiThreaded")]
            public bool MultiThreaded { get; set; }

            [Option("DontInsertNewlineAfterLocalLabels")]
            public bool DontInsertNewlineAfterLocalLabels { get; set; }

            [Option("DontAddSizeToOpcodesAndKeyword")]
            public bool DontAddSizeToOpcodesAndKeyword { get; set; }

            [Option("DontAddColonAfterLabel")]
            public bool DontAddColonAfterLabel { get; set; }

            [Option("DontAddColonAfterLocalLabel")]
            public bool DontAddColonAfterLocalLabel { get; set; }

            [Option("DontRemoveColonAfterLabel")]
            public bool DontRemoveColonAfterLabel { get; set; }

            [Option("DontRemoveColonAfterLocalLabel")]
            public bool DontRemoveColonAfterLocalLabel { get; set; }


            /// <summary>
            /// Required by both newline-insertion steps; without it no label is split from its
            /// code.
            /// </summary>
            [Option('d', "AllowDangerousOperations",
              HelpText = "Allows certain operations that may break code (Specifically: Newline after label or local label may break code or data is auto aligned. If you use an assembler like vasm, it will warn if there is any auto alignment happening, so fix up all of those issues before using this function")]
            public bool AllowDangerousOperations { get; set; }

        }


    }
}
