/*
 * Runs the built UPDATER.exe end to end against a throwaway install folder, then checks what it
 * leaves on disk and shows on screen. Each test lays the folder out in the constructor and
 * rewrites the program's config to the chosen update URL. It then runs the program in a fresh
 * AppDomain, where an InstalledUpdater proxy hooked on the message loop records the window and
 * presses buttons. Update tests serve an in-memory zip from a local HttpListener and count its
 * requests; loader checks poll for the log the loader writes.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace UPDATER.Tests
{
    // Runs inside an AppDomain whose base is the "SNAKE UPDATER" folder of a throwaway install folder.
    public class InstalledUpdater : MarshalByRefObject
    {
        /// <summary>
        /// shown stays null until the first idle pass that finds the window, and it gates the
        /// one-time clicks; status is rewritten on every pass as "text|colour name".
        /// </summary>
        string shown, status;

        // Once the program's window shows, clicks the named button as often as asked (or closes the window);
        // closes it on a red status.
        public void Watch(string button, int clicks)
        {
            // Watch runs inside the child domain, so this handler joins the message loop that
            // ExecuteAssembly starts there; it fires each time the loop runs out of messages, not
            // once.
            Application.Idle += (sender, e) =>
            {
                var form = Application.OpenForms.OfType<Updater>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                var label = form.Controls["labelStatus"];
                status = label.Text + "|" + label.ForeColor.Name;
                if (shown == null)
                {
                    // With the status hidden at start this gives "UPDATER|X:True|METTRE A JOUR LE
                    // LOADER:True|Status Update:False", controls taken in tab order.
                    shown = form.Text + "|" + string.Join("|", form.Controls.Cast<Control>().OrderBy(c => c.TabIndex).Select(c => c.Text + ":" + c.Visible));
                    if (button == null)
                    {
                        form.Close();
                    }
                    else
                    {
                        // All clicks go back to back in a single pass, so with 2 the second click
                        // lands before the loop handles any other message.
                        for (int i = 0; i < clicks; i++)
                        {
                            ((Button)form.Controls[button]).PerformClick();
                        }
                    }
                }
                else if (label.ForeColor == Color.Red)
                {
                    // Without this, an error would leave the window open and the run would not
                    // end.
                    form.Close();
                }
            };
        }

        // The window as first shown, and the last status.
        public string[] Seen() => new[] { shown, status };
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose wrap every test
    /// and requests starts at zero each time.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        // Mono keeps the first UPDATER.exe that a domain loads, with its path, for all later domains: so every
        // test lays out its install folder anew at the same path.
        static readonly string root = Path.Combine(Path.GetTempPath(), "loader-test-" + Guid.NewGuid().ToString("N"));
        static readonly string install = Path.Combine(root, "Alien Loader");
        static readonly string updaterFolder = Path.Combine(install, "SNAKE UPDATER");
        readonly string built = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Lays out files the update must remove (old.txt, old folder) next to uninstaller files it
        /// must keep.
        /// </summary>
        public UpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(install, "old folder"));
            Directory.CreateDirectory(updaterFolder);
            File.WriteAllText(Path.Combine(install, "old folder", "old.txt"), "old");
            File.WriteAllText(Path.Combine(install, "old.txt"), "old");
            File.WriteAllText(Path.Combine(install, "unins000.dat"), "uninstall");
            File.WriteAllText(Path.Combine(install, "unins000.exe"), "uninstall");
            File.Copy(Path.Combine(built, "Alien Loader.exe"), Path.Combine(install, "Alien Loader.exe"));
            foreach (var file in new[] { "UPDATER.exe", "MetroFramework.dll" })
            {
                File.Copy(Path.Combine(built, file), Path.Combine(updaterFolder, file));
            }
        }

        public void Dispose()
        {
            // File.Copy without overwrite throws if the target exists, so the next constructor
            // needs this tree gone.
            Directory.Delete(root, true);
        }

        string[] Run(string button, string updateUrl = "http://127.0.0.1:1/main.zip", int clicks = 1)
        {
            string config = Path.Combine(updaterFolder, "UPDATER.exe.config");
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(Path.Combine(built, "UPDATER.exe.config")), "<value>.*</value>", "<value>" + updateUrl + "</value>"));
            var domain = AppDomain.CreateDomain("installed updater", null, new AppDomainSetup { ApplicationBase = updaterFolder + Path.DirectorySeparatorChar, ConfigurationFile = config });
            // Loads this test assembly into the child domain and returns a proxy, so Watch and
            // Seen run there.
            var updater = (InstalledUpdater)domain.CreateInstanceFromAndUnwrap(typeof(InstalledUpdater).Assembly.Location, typeof(InstalledUpdater).FullName);
            updater.Watch(button, clicks);
            // Blocks until the program's entry point returns; only then are the recorded values
            // read.
            domain.ExecuteAssembly(Path.Combine(updaterFolder, "UPDATER.exe"));
            return updater.Seen();
        }

        int requests;

        // Serves the update archive at /main.zip and answers 404 elsewhere, counting requests; clicks the update
        // button twice, as a double click does.
        string[] RunUpdate(string path)
        {
            var archive = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the ZipArchive is disposed, and that
            // disposal writes the zip's directory, so the archive is complete before it is served.
            using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
            {
                void Add(string name, byte[] data)
                {
                    // Every entry sits under one top folder, which the update test expects to find
                    // removed afterwards.
                    using (var entry = zip.CreateEntry("Alien-Loader-main/" + name).Open())
                    {
                        entry.Write(data, 0, data.Length);
                    }
                }
                Add("Alien Loader.exe", File.ReadAllBytes(Path.Combine(built, "Alien Loader.exe")));
                Add("new.txt", Encoding.UTF8.GetBytes("new"));
                Add("data/nested folder/nested.txt", Encoding.UTF8.GetBytes("nested"));
                // Placeholder bytes: the update test checks the installed updater still matches
                // the built one, so this entry must not replace it.
                Add("SNAKE UPDATER/UPDATER.exe", Encoding.UTF8.GetBytes("archived updater"));
            }
            // Port 0 lets the system pick a free port; the TCP listener is stopped so HttpListener
            // can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // Each completion answers one request and then waits for the next; once the using
                // block disposes the server, the pending wait does not complete successfully, so
                // no continuation runs and the chain ends.
                void Serve() => server.GetContextAsync().ContinueWith(request =>
                {
                    Interlocked.Increment(ref requests);
                    var response = request.Result.Response;
                    if (request.Result.Request.Url.AbsolutePath == "/main.zip")
                    {
                        response.OutputStream.Write(archive.ToArray(), 0, (int)archive.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                    response.Close();
                    Serve();
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
                Serve();
                // Returning inside the using keeps the server up for the whole run.
                return Run("btnUpdate", url + path, 2);
            }
        }

        bool LoaderStarted()
        {
            // The loader is a separate process, so its log can appear late; this waits up to 300 ×
            // 100 ms = 30 s.
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(install, "loader.log")); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(Path.Combine(install, "loader.log"));
        }

        [Fact]
        public void StartShowsTheUpdaterWindowWithTheStatusHidden()
        {
            Assert.Equal("UPDATER|X:True|METTRE A JOUR LE LOADER:True|Status Update:False", Run(null)[0]);
        }

        [Fact]
        public void UpdateReplacesTheInstallFolderWithTheArchiveAndStartsTheLoader()
        {
            RunUpdate("main.zip");

            Assert.False(File.Exists(Path.Combine(install, "old.txt")));
            Assert.False(Directory.Exists(Path.Combine(install, "old folder")));
            // Uninstaller files are kept.
            Assert.True(File.Exists(Path.Combine(install, "unins000.dat")) && File.Exists(Path.Combine(install, "unins000.exe")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(install, "new.txt")));
            Assert.Equal("nested", File.ReadAllText(Path.Combine(install, "data", "nested folder", "nested.txt")));
            // The archive's SNAKE UPDATER entry is not written over the running updater.
            Assert.Equal(File.ReadAllBytes(Path.Combine(built, "UPDATER.exe")), File.ReadAllBytes(Path.Combine(updaterFolder, "UPDATER.exe")));
            Assert.False(File.Exists(Path.Combine(install, "AlienLoaderUpdate.zip")));
            Assert.False(Directory.Exists(Path.Combine(install, "Alien-Loader-main")));
            Assert.True(LoaderStarted());
            // The double click from RunUpdate yields one download.
            Assert.Equal(1, requests);
        }

        [Fact]
        public void UpdateEndsInARedErrorWhereTheArchiveIsMissing()
        {
            string status = RunUpdate("missing.zip")[1];

            Assert.StartsWith("Errore : \n", status);
            Assert.Contains("404", status);
            Assert.EndsWith("|Red", status);
            Assert.False(File.Exists(Path.Combine(install, "AlienLoaderUpdate.zip")));
            Assert.True(File.Exists(Path.Combine(install, "old.txt")) && File.Exists(Path.Combine(install, "Alien Loader.exe")));
        }

        [Fact]
        public void CloseStartsTheLoaderAndClosesTheWindow()
        {
            Run("btnClose");

            Assert.True(LoaderStarted());
        }

        [Fact]
        public void RelativePathUsesThePlatformSeparatorAndKeepsSpaces()
        {
            string basePath = Path.Combine(root, "base");

            // The result uses the platform separator and keeps spaces as plain spaces, not %20.
            Assert.Equal(Path.Combine("two words", "nested", "file.txt"), Updater.GetRelativePath(basePath, Path.Combine(basePath, "two words", "nested", "file.txt")));
        }
    }
}
