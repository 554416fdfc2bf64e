// Stand-in for the CAD host's command-line editor: messages go to standard output, prompt answers
// come from standard input, one line per answer (Console.SetIn lets a test queue the answers).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;

[assembly: InternalsVisibleTo("Runner")]

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Has no Error or Other value, unlike the host's enum, so no prompt here can report either.
    /// </summary>
    public enum PromptStatus
    {
        Cancel = -5002,
        None = 5000,
        Keyword = -5005,
        OK = 5100,
        Modeless = 5027,
    }

    public partial class Editor
    {
        internal Editor(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        /// <summary>Raised by the host when a command has ended and the editor waits for the next.</summary>
        public event EventHandler EnteringQuiescentState;

        internal void OnEnteringQuiescentState() => EnteringQuiescentState?.Invoke(this, EventArgs.Empty);

        public void WriteMessage(string message)
        {
            Console.Out.Write(message);
        }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Out.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>
        /// Reads one answer line. The end of the input, or a line "^C", cancels the prompt.
        /// </summary>
        internal static string ReadAnswer()
        {
            string line = Console.In.ReadLine();
            if (line == null || line.Trim() == "^C")
                return null;
            return line.Trim();
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                WriteMessage(options.FullMessage());
                string answer = ReadAnswer();
                if (answer == null)
                {
                    WriteMessage("*Cancel*\n");
                    return new PromptResult(PromptStatus.Cancel, null);
                }
                if (answer.Length == 0)
                {
                    if (!string.IsNullOrEmpty(options.Keywords.Default))
                        return new PromptResult(PromptStatus.Keyword, options.Keywords.Default);
                    if (options.AllowNone)
                        return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                Keyword keyword = options.Keywords.Find(answer);
                if (keyword != null)
                    return new PromptResult(PromptStatus.Keyword, keyword.GlobalName);
                WriteMessage("Invalid option keyword.\n");
            }
        }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptOptions
    {
        public PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public bool AllowNone { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }

        internal string FullMessage()
        {
            string text = Message ?? "";
            if (Keywords.Count > 0)
                text += " [" + string.Join("/", Keywords.ConvertAll(k => k.DisplayName)) + "]";
            if (!string.IsNullOrEmpty(Keywords.Default))
                text += " <" + (Keywords.Find(Keywords.Default)?.DisplayName ?? Keywords.Default) + ">";
            return text + ": ";
        }
    }

    public class Keyword
    {
        internal Keyword(string globalName, string localName, string displayName)
        {
            GlobalName = globalName;
            LocalName = localName;
            DisplayName = displayName;
        }

        public string GlobalName { get; }
        public string LocalName { get; }
        public string DisplayName { get; }

        /// <summary>
        /// An answer selects the keyword when it is its local or global name, or the capital
        /// letters of the local name, ignoring case.
        /// </summary>
        internal bool Matches(string answer)
        {
            if (answer.StartsWith("_"))
                return string.Equals(answer.Substring(1), GlobalName, StringComparison.OrdinalIgnoreCase);
            string shortcut = string.Concat(Array.FindAll(LocalName.ToCharArray(), char.IsUpper));
            return string.Equals(answer, LocalName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(answer, GlobalName, StringComparison.OrdinalIgnoreCase)
                || (shortcut.Length > 0 && string.Equals(answer, shortcut, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class KeywordCollection : List<Keyword>
    {
        public string Default { get; set; }

        public void Add(string globalName, string localName, string displayName)
        {
            Add(new Keyword(globalName, localName, displayName));
        }

        internal Keyword Find(string answer) => base.Find(k => k.Matches(answer));
    }
}
