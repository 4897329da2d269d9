using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Shallow.Tests
{
    /// <summary>
    /// Runs the program through its own Main on files in a temp folder. All tests stay in this
    /// one class, so they never run at the same time and can share the captured console.
    /// </summary>
    public class ShallowTests : IDisposable
    {
        /// <summary>
        /// One writer collects both standard output and standard error, so each assertion can
        /// search a single text for messages from either stream.
        /// </summary>
        static StringWriter output = new StringWriter();

        static ShallowTests()
        {
            // Set once, before the first run: the parser keeps the error writer it first sees.
            Console.SetOut(output);
            Console.SetError(output);
        }

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty temp folder,
        /// and Dispose removes it with all its files.
        /// </summary>
        string folder = Directory.CreateTempSubdirectory("shallow").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static int Run(params string[] args)
        {
            // Cleared before every run so that assertions only see the text written by this run.
            output.GetStringBuilder().Clear();
            // Main is non-public, so it is found by reflection on the loaded assembly. Its int
            // result is the exit code: 0 on success, 1 for help or errors.
            MethodInfo main = Assembly.Load("Shallow").GetType("Shallow.Shallow", true).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { args });
        }

        string Write(string name, params string[] lines)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        static string[] Read(string path)
        {
            return File.ReadAllLines(path);
        }

        [Fact]
        public void FormatsOneFileInPlace()
        {
            string file = Write("a.s",
                "* Main",
                "Start\tMOVE.L\t#1,D0\t; Keep THIS",
                "\tIFD\tDEBUG",
                "\tADD\tD1,D2",
                "\tENDIF",
                "\tLEA\tmsg(PC),A0 ; Load",
                "msg\tDC.B\t'MOVE D0',0");

            Assert.Equal(0, Run("-i", file));

            string[] lines = Read(file);
            Assert.Equal(new[] {
                "* Main",
                "Start:move.l\t#1,d0\t; Keep THIS",
                "\tifd\tDEBUG",
                "\t\tadd.w\td1,d2",
                "\tendif",
                "\tlea\t\tmsg(pc),a0\t; Load",
                "msg:dc.b\t'MOVE D0',0" }, lines.Take(7));
            // The one extra line is the hash that "-i" alone appends when no option turns it off.
            Assert.Equal(8, lines.Length);
            Assert.StartsWith(";Shallow Hash=", lines[7]);
        }

        [Fact]
        public void FormatsIntoAnotherFile()
        {
            string input = Write("in.s", "\tRTS");
            string outputFile = Path.Combine(folder, "out.s");

            // With a separate output file the input keeps its original text, and no hash line is
            // added.
            Assert.Equal(0, Run("-i", input, "-o", outputFile, "--DontSaveChecksum"));

            Assert.Equal(new[] { "\tRTS" }, Read(input));
            Assert.Equal(new[] { "\trts" }, Read(outputFile));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FormatsEveryFileInAList(bool multiThreaded)
        {
            string first = Write("1.s", "\tRTS");
            string second = Write("2.s", "\tNOP", "\tMOVE\tD0,D1");
            // The list file holds one path per line.
            string list = Write("list.txt", first, second);

            string[] args = { "-l", list, "--DontSaveChecksum" };
            // Both modes must give the same results.
            Assert.Equal(0, Run(multiThreaded ? args.Append("--MultiThreaded").ToArray() : args));

            Assert.Equal(new[] { "\trts" }, Read(first));
            Assert.Equal(new[] { "\tnop", "\tmove.w\td0,d1" }, Read(second));
        }

        [Fact]
        public void SkipsFilesAlreadyFormatted()
        {
            string file = Write("a.s", "\tRTS");
            Run("-i", file, "-v");
            string[] formatted = Read(file);

            // The second run finds the hash it wrote itself, and "-v" makes it report the skip.
            Assert.Equal(0, Run("-i", file, "-v"));
            Assert.Contains("File was not modified - skipped processing", output.ToString());
            Assert.Equal(formatted, Read(file));

            // An edited file no longer matches its hash and is formatted again.
            File.WriteAllLines(file, new[] { "\tNOP" }.Concat(formatted));
            Run("-i", file, "-v");
            Assert.DoesNotContain("skipped processing", output.ToString());
            Assert.Equal(new[] { "\tnop", "\trts" }, Read(file).Take(2));
            // The old hash line moved down by one line and has been replaced by a new hash.
            Assert.NotEqual(formatted[1], Read(file)[2]);

            string plain = Write("b.s", "\tRTS");
            Run("-i", plain, "--DontSaveChecksum");
            Assert.Equal(new[] { "\trts" }, Read(plain));
        }

        [Fact]
        public void MovesLabelsOntoTheirOwnLine()
        {
            string[] source = { "Start\tMOVE.L\t#1,D0", ".loop\tDBRA\tD0,.loop" };
            string both = Write("a.s", source);
            string localOnly = Write("b.s", source);

            Run("-i", both, "-d", "--DontSaveChecksum");
            // With this option only the local label, the one starting with a dot, goes on its own
            // line.
            Run("-i", localOnly, "-d", "--DontInsertNewlineAfterLabels", "--DontSaveChecksum");

            Assert.Equal(new[] { "Start:", "\tmove.l\t#1,d0", ".loop:", "\tdbra\td0,.loop" }, Read(both));
            Assert.Equal(new[] { "Start:move.l\t#1,d0", ".loop:", "\tdbra\td0,.loop" }, Read(localOnly));
        }

        [Fact]
        public void ChoosesTheLayout()
        {
            string file = Write("a.s", "Start:\tMOVE\tD0,D1", "\tIFD\tX", "\tADD\tD1,D2", "\tENDIF");

            Run("-i", file, "--DontUseTabs", "--IndentSpacesPerTab", "2", "--SpacesBeforeParameters", "10",
                "--DontForceLowerCaseKeywords", "--DontAddSizeToOpcodesAndKeyword", "--DontAddColonAfterLabel", "--DontSaveChecksum");

            // The opcode is padded with spaces to 10 characters, and each nesting level adds 2
            // spaces. The parameter after IFD keeps its tab.
            Assert.Equal(new[] { "Start MOVE      D0,D1", "  IFD\tX", "    ADD       D1,D2", "  ENDIF" }, Read(file));
        }

        [Fact]
        public void PrintsUsageAndErrors()
        {
            Assert.Equal(1, Run("--help"));
            Assert.Contains("--SpacesBeforeParameters", output.ToString());

            // A value that is not a number fails with an error and also prints the usage text.
            Assert.Equal(1, Run("--MinimumIndent", "many"));
            Assert.Contains("ERROR", output.ToString());
            Assert.Contains("--DontUseTabs", output.ToString());

            // Options alone are not enough: an input file or a list file is required.
            Assert.Equal(1, Run("-v"));
            Assert.Contains("Error: Missing input filename or list filename", output.ToString());
        }

        [Fact]
        public void LeavesStringsAndCommentsAlone()
        {
            string file = Write("a.s",
                "; IF MOVE D0",
                "* MACRO",
                "\tMOVE.L\t#\"D0;IF\",D1\t; ENDIF MOVE",
                "\tDC.B\t\"ADD D0\",0");

            Run("-i", file, "--DontSaveChecksum");

            // Text in quotes and in comments keeps its case. A semicolon inside quotes does not
            // start a comment.
            Assert.Equal(new[] {
                "; IF MOVE D0",
                "* MACRO",
                "\tmove.l\t#\"D0;IF\",d1\t; ENDIF MOVE",
                "\tdc.b\t\"ADD D0\",0" }, Read(file));
        }

        [Fact]
        public void IndentsByNesting()
        {
            string file = Write("a.s",
                "\tIFD\tA",
                "\tIFND\tFAST",
                "\tNOP",
                "\tELSE",
                "\tRTS",
                "\tENDIF",
                "\tENDIF",
                "Name\tMACRO",
                "\tREPT\t2",
                "\tNOP",
                "\tENDR",
                "\tENDM",
                "\tENDIF",
                "\tNOP");

            Run("-i", file, "--DontSaveChecksum");

            // An ENDIF with no open block stays at the base indent.
            Assert.Equal(new[] {
                "\tifd\tA",
                "\t\tifnd\tFAST",
                "\t\t\tnop",
                "\t\telse",
                "\t\t\trts",
                "\t\tendif",
                "\tendif",
                "Name:macro",
                "\t\trept\t2",
                "\t\t\tnop",
                "\t\tendr",
                "\tendm",
                "\tendif",
                "\tnop" }, Read(file));
        }

        [Fact]
        public void RemovesTheColonFromLabelsWithEquals()
        {
            string file = Write("a.s", "FOO: = 3", "BAR:\tEQU\t1", ".loc: = 2");

            Run("-i", file, "--DontSaveChecksum");

            // The colon is dropped before "=" but kept before EQU.
            Assert.Equal(new[] { "FOO=\t\t3", "BAR: equ\t1", ".loc=\t\t2" }, Read(file));
        }

        [Fact]
        public void AlignsEachGroupFromItsFirstLine()
        {
            string file = Write("a.s",
                "LONGERNAME EQU 2",
                "FOO EQU 1",
                "* Code",
                "\tmove.l\t#100000,d0\t; first",
                "\trts\t; second",
                "* Constants",
                "SCREEN_WIDTH = 320",
                "H = 256");

            Run("-i", file, "--DontSaveChecksum");

            // Comment lines split the file into groups, and each group gets its own alignment.
            Assert.Equal(new[] {
                "LONGERNAME:\tequ\t2",
                "FOO:\t\tequ\t1",
                "* Code",
                "\tmove.l\t#100000,d0\t; first",
                "\trts\t\t\t\t\t; second",
                "* Constants",
                "SCREEN_WIDTH=\t320",
                "H=\t\t\t\t256" }, Read(file));
        }
    }
}
