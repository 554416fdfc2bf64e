/*
 * End-to-end tests that drive the Runner process through RunnerSession.Run, each with a fresh
 * settings file path. They cover the auto-check switch prompt and how it persists, a cancelled
 * prompt, a drawing that cannot be opened, a command's start marker, and unknown commands.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class RunnerTests
    {
        /// <summary>
        /// Only a random name under the temp folder is made; the file itself is not created here.
        /// </summary>
        private static string NewEnvFile() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void AutoCheckSwitchDefaultsOnAndPersistsBetweenRuns()
        {
            string env = NewEnvFile();
            // The empty line after the command accepts the default, which is shown as <oN>.
            string first = RunnerSession.Run("PLANTDWGCHECKERAUTOCHECK\n\n", env);
            Assert.Contains("<oN>", first);
            Assert.Contains("will run automatically", first);
            Assert.Contains("DWGCHECKERAUTOCHECKSWITCH=1", File.ReadAllText(env));

            Assert.Contains("will not run automatically", RunnerSession.Run("PLANTDWGCHECKERAUTOCHECK\nOff\n", env));
            Assert.Contains("DWGCHECKERAUTOCHECKSWITCH=0", File.ReadAllText(env));
        }

        [Fact]
        public void StoredZeroDefaultsOffAndCancelKeepsIt()
        {
            string env = NewEnvFile();
            // A stored value of -2 makes the prompt default to Off.
            File.WriteAllText(env, "DWGCHECKERAUTOCHECKSWITCH=-2\n");
            string output = RunnerSession.Run("PLANTDWGCHECKERAUTOCHECK\n^C\n", env);
            Assert.Contains("<Off>", output);
            Assert.Contains("*Cancel*", output);
            // Cancelling leaves the stored value unchanged.
            Assert.Contains("DWGCHECKERAUTOCHECKSWITCH=-2", File.ReadAllText(env));
        }

        [Fact]
        public void DrawingThatCannotBeOpenedIsReportedAndTheRunGoesOn()
        {
            // A random name is reused as a new project folder holding an empty drawing file.
            string folder = Directory.CreateDirectory(NewEnvFile()).FullName, drawing = Path.Combine(folder, "x.dwg");
            File.WriteAllText(Path.Combine(folder, "Project.xml"), "<Project/>");
            File.WriteAllText(drawing, "");
            // The empty file is reported as BadDwgFile, and the runner still reaches its command
            // prompt.
            Assert.Equal("Drawing \"" + drawing + "\" could not be opened: BadDwgFile.\nCommand: ", RunnerSession.Run("", NewEnvFile(), folder, drawing));
        }

        [Fact]
        public void TestDwg2dDefWritesItsStartMarker()
        {
            string output = RunnerSession.Run("TestDwg2dDef\n", NewEnvFile());
            Assert.Contains(">> Start Dwg2dDefCmd::TestDwg2dDef", output);
        }

        [Fact]
        public void UnknownCommandGetsTheHostMessageAndEmptyLineDoesNothing()
        {
            string output = RunnerSession.Run("\nNOSUCHCOMMAND\n", NewEnvFile());
            // A blank line just brings back the prompt, so two prompts appear before the message.
            Assert.Equal("Command: Command: Unknown command \"NOSUCHCOMMAND\".  Press F1 for help.\nCommand: ", output);
        }
    }
}
