// Stand-in for the phone's /system/bin/sh as adb's `shell:` service runs it: the commands the
// program and `adb install` run (am start/force-stop, pm install/uninstall/path/list, getprop,
// rm, ls, mkdir, echo), answered with the output Android gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace StandInPhone
{
    /// <summary>
    /// Runs a command line the way adb's shell: service does. It splits the line into commands and
    /// words, drops redirections, and hands each command by name to a handler. The handlers read or
    /// change the phone's Store, or start and stop its Daemon, and the outputs of all commands are
    /// joined into one string.
    /// </summary>
    class Shell
    {
        readonly Phone phone;

        public Shell(Phone phone)
        {
            this.phone = phone;
        }

        public string Run(string cmdline)
        {
            var output = new StringBuilder();
            foreach (List<string> command in Split(cmdline))
            {
                // Redirections (</dev/null, >file, 2>&1) are dropped: output always goes back to adb.
                var words = new List<string>();
                for (int i = 0; i < command.Count; i++)
                {
                    string t = command[i].TrimStart('0', '1', '2');
                    if (t.StartsWith("<") || t.StartsWith(">")) { if (t == "<" || t == ">" || t == ">>") i++; continue; }
                    words.Add(command[i]);
                }
                if (words.Count == 0) continue;
                Log.Write("shell: " + string.Join(" ", words));
                output.Append(RunOne(words));
            }
            return output.ToString();
        }

        string RunOne(List<string> w)
        {
            switch (w[0])
            {
                case "am": return Am(w);
                case "pm": return Pm(w);
                case "getprop":
                    if (w.Count > 1) return (phone.Prop(w[1]) ?? "") + "\n";
                    return string.Concat(phone.Props().Select(p => "[" + p.Key + "]: [" + p.Value + "]\n"));
                case "echo": return string.Join(" ", w.Skip(1)) + "\n";
                // A directory is removed only when -r appears as a word of its own. With -rf it
                // stays in place and no error is printed, while Android's rm -rf deletes it.
                case "rm":
                    foreach (string path in w.Skip(1).Where(a => !a.StartsWith("-")))
                    {
                        string local = phone.Store.Local(path);
                        if (File.Exists(local)) File.Delete(local);
                        else if (Directory.Exists(local) && w.Contains("-r")) Directory.Delete(local, true);
                        else if (!w.Contains("-f") && !w.Contains("-rf")) return "rm: " + path + ": No such file or directory\n";
                    }
                    return "";
                case "mkdir":
                    foreach (string path in w.Skip(1).Where(a => !a.StartsWith("-")))
                        Directory.CreateDirectory(phone.Store.Local(path));
                    return "";
                case "ls":
                    {
                        // Flags are ignored, so names that start with a dot are listed even
                        // without -a, unlike Android's ls.
                        string path = w.Skip(1).FirstOrDefault(a => !a.StartsWith("-")) ?? "/sdcard";
                        string local = phone.Store.Local(path);
                        if (File.Exists(local)) return path + "\n";
                        if (!Directory.Exists(local)) return "ls: " + path + ": No such file or directory\n";
                        return string.Concat(Directory.GetFileSystemEntries(local).Select(e => Path.GetFileName(e) + "\n").OrderBy(e => e));
                    }
                default:
                    return "/system/bin/sh: " + w[0] + ": not found\n";
            }
        }

        string Am(List<string> w)
        {
            if (w.Count >= 3 && w[1] == "force-stop")
            {
                if (w[2] == Phone.DaemonPackage) phone.Daemon.Stop();
                return "";
            }
            if (w.Count >= 2 && w[1] == "start")
            {
                int n = w.IndexOf("-n");
                if (n < 0 || n + 1 >= w.Count) return "Error: Activity not started, unable to resolve Intent\n";
                string component = w[n + 1];
                int slash = component.IndexOf('/');
                string pkg = slash > 0 ? component.Substring(0, slash) : component;
                string cls = slash > 0 ? component.Substring(slash + 1) : "";
                string fullCls = cls.StartsWith(".") ? pkg + cls : cls;
                string head = "Starting: Intent { cmp=" + component + " }\n";
                if (phone.FindApp(pkg) == null)
                    return head + "Error type 3\nError: Activity class {" + pkg + "/" + fullCls + "} does not exist.\n";
                if (pkg == Phone.DaemonPackage)
                {
                    if (cls == ".AndroidDaemon") phone.Daemon.Start();
                    else if (cls == ".stopDaemon") phone.Daemon.Stop();
                    else return head + "Error type 3\nError: Activity class {" + pkg + "/" + fullCls + "} does not exist.\n";
                }
                return head;
            }
            return "usage: am [start|force-stop] ...\n";
        }

        string Pm(List<string> w)
        {
            string sub = w.Count > 1 ? w[1] : "";
            var args = w.Skip(2).ToList();
            switch (sub)
            {
                case "install":
                    {
                        string path = args.LastOrDefault(a => !a.StartsWith("-"));
                        if (path == null) return "Error: no package specified\n";
                        string error = phone.Install(path, args.Contains("-r"), args.Contains("-s") ? 1 : 0, out XmlElement node);
                        return error == null ? "Success\n" : "Failure [" + error + "]\n";
                    }
                case "uninstall":
                    {
                        string pkg = args.LastOrDefault(a => !a.StartsWith("-"));
                        return phone.Uninstall(pkg) ? "Success\n" : "Failure [DELETE_FAILED_INTERNAL_ERROR]\n";
                    }
                case "path":
                    {
                        XmlElement app = phone.FindApp(args.FirstOrDefault() ?? "");
                        return app == null ? "" : "package:" + Store.Text(app, "sourcedir") + "\n";
                    }
                case "list":
                    if (args.FirstOrDefault() != "packages") return "";
                    return string.Concat(phone.Apps().Where(a => (!args.Contains("-3") || Store.Text(a, "issystem") != "1")
                            && (!args.Contains("-s") || Store.Text(a, "issystem") == "1"))
                        .Select(a => "package:" + Store.Text(a, "packagename") + "\n"));
                default:
                    return "Error: unknown command '" + sub + "'\n";
            }
        }

        /// <summary>Splits a command line into commands (at ; and &&) and shell words (quotes, backslash).</summary>
        static List<List<string>> Split(string line)
        {
            var commands = new List<List<string>>();
            var words = new List<string>();
            var word = new StringBuilder();
            bool inWord = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\'')
                {
                    int end = line.IndexOf('\'', i + 1);
                    if (end < 0) end = line.Length;
                    word.Append(line, i + 1, end - i - 1);
                    i = end; inWord = true;
                }
                else if (c == '"')
                {
                    i++;
                    while (i < line.Length && line[i] != '"')
                    {
                        if (line[i] == '\\' && i + 1 < line.Length) i++;
                        word.Append(line[i++]);
                    }
                    inWord = true;
                }
                else if (c == '\\' && i + 1 < line.Length) { word.Append(line[++i]); inWord = true; }
                else if (char.IsWhiteSpace(c) || c == ';' || (c == '&' && i + 1 < line.Length && line[i + 1] == '&'))
                {
                    if (inWord) { words.Add(word.ToString()); word.Clear(); inWord = false; }
                    if (c != ';' && c != '&') continue;
                    if (c == '&') i++;
                    // Here && only ends a command, as ; does, so the next command runs even when
                    // the one before it failed, which sh would not do. The characters | and || are
                    // not operators here and stay inside the words.
                    commands.Add(words);
                    words = new List<string>();
                }
                else { word.Append(c); inWord = true; }
            }
            if (inWord) words.Add(word.ToString());
            commands.Add(words);
            return commands;
        }
    }
}
