/*
 * Replaces the installed program in the folder above the updater's own folder with a freshly
 * downloaded archive, then starts the main executable and exits. A click on the update button runs
 * UpdateApplication, which downloads first, deletes old files and folders except those filtered
 * out by name, extracts the archive, copies its contents over the install and removes the
 * temporary archive and folder. Every progress or error message goes through UpdateStatusLabel,
 * and each new message replaces the previous one. The helper methods delete files and folders with
 * one retry after ending processes that a WMI query returns for the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Net.Http;
using System.IO.Compression;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Drawing;

namespace UPDATER
{
    public partial class Updater : MetroFramework.Forms.MetroForm
    {
        public Updater()
        {
            InitializeComponent();
        }

        // Funzione per calcolare il percorso relativo
        public static string GetRelativePath(string basePath, string path)
        {
            // A trailing separator is appended so MakeRelativeUri treats the base as a directory;
            // without it the last segment counts as a file name and is dropped, e.g. base
            // C:\app\Alien-Loader-main and file C:\app\Alien-Loader-main\data\a.txt give
            // data\a.txt.
            var baseUri = new Uri(Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            var pathUri = new Uri(Path.GetFullPath(path));

            // Confrontare se gli schemi Uri sono uguali
            if (baseUri.Scheme != pathUri.Scheme)
            {
                // MakeRelativeUri returns the absolute target when the schemes differ, so the
                // mismatch is raised instead of producing a path that is not relative.
                throw new InvalidOperationException("URI schemes do not match.");
            }

            // Calcolare il percorso relativo
            return Uri.UnescapeDataString(baseUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The button stays disabled while the update runs so a second click cannot start a
        /// parallel run; the status label starts hidden and is shown here.
        /// </summary>
        private async void btnUpdate_Click(object sender, EventArgs e)
        {
            labelStatus.Visible = true;
            btnUpdate.Enabled = false;
            await UpdateApplication();
            btnUpdate.Enabled = true;
        }

        /// <summary>
        /// The download happens before any deletion, so a failed request reaches the final catch
        /// with the install still untouched.
        /// </summary>
        public async Task UpdateApplication()
        {
            // Cartella di installazione dell'applicazione
            string baseDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            // baseDirectory is the parent of the updater's folder, e.g. C:\X\UPDATER\ gives C:\X,
            // and the archive is written there.
            string zipPath = Path.Combine(baseDirectory, "AlienLoaderUpdate.zip");
            // The archive is extracted into baseDirectory and the copy loop reads from this
            // folder, so the archive's top-level folder must carry this name.
            string extractPath = Path.Combine(baseDirectory, "Alien-Loader-main");
            // These names are matched against the file name alone, case-insensitively, in any
            // subfolder.
            string[] filesToKeep = new string[] { "unins000.dat", "unins000.exe" };

            UpdateStatusLabel("Aggiornamento dell'applicazione in corso...", Color.Green);
            // The delays only give each status message time to be read.
            await Task.Delay(2000);
            try
            {
                // Scarica l'aggiornamento prima di eliminare i vecchi file
                UpdateStatusLabel("Download dell'aggiornamento dal repository GitHub in corso...", Color.Green);
                await Task.Delay(2000);
                byte[] response;
                using (var client = new HttpClient())
                {
                    // The whole archive is held in memory; a failing HTTP status throws and
                    // nothing has been deleted yet.
                    response = await client.GetByteArrayAsync(Snake_UPDATER.Properties.Settings.Default.UpdateUrl);
                }
                UpdateStatusLabel("Pulizia dei vecchi file...", Color.Green);
                await Task.Delay(2000);
                // A file survives cleanup when its full path contains "UPDATER" anywhere, which
                // keeps the updater's own files, or when its name is one of filesToKeep.
                var files = Directory.GetFiles(baseDirectory, "*", SearchOption.AllDirectories)
                                     .Where(file => file.IndexOf("UPDATER", StringComparison.OrdinalIgnoreCase) < 0 && !filesToKeep.Contains(Path.GetFileName(file), StringComparer.OrdinalIgnoreCase))
                                     .ToArray();

                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (IOException)
                    {
                        // A locked file is reported and skipped, and the loop goes on with the
                        // rest.
                        UpdateStatusLabel("File bloccato o in uso : \n" + file + ". \nIgnorato.", Color.Orange);
                    }
                    catch (Exception ex)
                    {
                        UpdateStatusLabel("Erreur lors de la suppression du fichier : \n" + file + ". \n" + ex.Message, Color.Red);
                    }
                }

                // Only direct subfolders are listed, each is deleted with its whole tree, and this
                // test looks for "SNAKE UPDATER" rather than the shorter "UPDATER" used for files.
                var directories = Directory.GetDirectories(baseDirectory)
                                           .Where(dir => dir.IndexOf("SNAKE UPDATER", StringComparison.OrdinalIgnoreCase) < 0);

                foreach (var dir in directories)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (IOException)
                    {
                        UpdateStatusLabel("Cartella bloccata o in uso : \n" + dir + ". \nIgnorato.", Color.Orange);
                    }
                    catch (Exception ex)
                    {
                        UpdateStatusLabel("Errore durante l'eliminazione della cartella : \n" + dir + ". \n" + ex.Message, Color.Red);
                    }
                }
                UpdateStatusLabel("Pulizia completata.", Color.Green);
                await Task.Delay(2000);

                // The archive is written only after cleanup, so the cleanup never lists it.
                File.WriteAllBytes(zipPath, response);
                UpdateStatusLabel("Estrazione dei file di aggiornamento...", Color.Green);
                await Task.Delay(2000);
                // Estrai il contenuto dello ZIP
                if (Directory.Exists(extractPath))
                {
                    // Elimina la cartella se esiste già
                    Directory.Delete(extractPath, true);
                }
                // ExtractToDirectory throws if a target file already exists, which is why any
                // earlier extract folder is deleted just before.
                ZipFile.ExtractToDirectory(zipPath, baseDirectory);
                UpdateStatusLabel("Copia dei file estratti...", Color.Green);
                await Task.Delay(2000);
                // Copia i file estratti, escludendoli a quelli della cartella "SNAKE UPDATER"
                DirectoryInfo extractedFolder = new DirectoryInfo(extractPath);
                // Each extracted file maps onto the same relative place under baseDirectory, e.g.
                // Alien-Loader-main\bin\x.dll becomes baseDirectory\bin\x.dll.
                foreach (FileInfo file in extractedFolder.GetFiles("*", SearchOption.AllDirectories))
                {
                    // Calcola il percorso relativo senza duplicare la parte iniziale del percorso
                    string relativePath = GetRelativePath(extractPath, file.FullName);

                    // Costruisci il percorso di destinazione
                    string destinationPath = Path.Combine(baseDirectory, relativePath);

                    // Salta se il file è nella cartella "SNAKE UPDATER"
                    if (destinationPath.IndexOf("UPDATER", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Paths containing "UPDATER" are not copied, so the running updater's
                        // files are not overwritten.
                        continue;
                    }
                    string destDir = Path.GetDirectoryName(destinationPath);
                    if (!Directory.Exists(destDir))
                    {
                        // CreateDirectory also creates every missing parent folder.
                        Directory.CreateDirectory(destDir);
                    }
                    try
                    {
                        // Existing files are overwritten; only IOException is handled here, and
                        // any other exception leaves the loop for the final catch and stops the
                        // remaining copies.
                        file.CopyTo(destinationPath, true);
                    }
                    catch (IOException)
                    {
                        UpdateStatusLabel("File bloccato o in uso : \n" + file.Name + ". \nIgnorato.", Color.Orange);
                    }
                }

                // Pulisci i file temporanei
                UpdateStatusLabel("Pulizia dei file temporanei...", Color.Green);
                await Task.Delay(2000);
                // The temporary folder and archive are removed only after every file has been
                // copied.
                Directory.Delete(extractPath, true);
                File.Delete(zipPath);

                UpdateStatusLabel("Aggiornamento completato con successo.", Color.Green);
                await Task.Delay(3000);
                // If the executable is missing, Process.Start throws, the final catch shows the
                // error and the form stays open; Application.Exit is reached only on success.
                Process.Start(Path.Combine(baseDirectory, "Alien Loader.exe"));
                Application.Exit();
            }
            catch (Exception ex)
            {
                // Files deleted before the failure stay deleted.
                UpdateStatusLabel("Errore : \n" + ex.Message, Color.Red);
            }
        }

        /// <summary>
        /// Each existing file is deleted; on IOException the processes found for it are ended and
        /// the delete is retried once, and an exception from that retry leaves this method to the
        /// caller.
        /// </summary>
        private void EnsureFilesCanBeDeleted(string[] files)
        {
            foreach (var file in files)
            {
                if (File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (IOException)
                    {
                        // Chiudi i processi che bloccano il file
                        CloseProcessesLockingFile(file);
                        File.Delete(file); // Riprova ad eliminare il file dopo averne chiuso i processi
                    }
                    catch (Exception ex)
                    {
                        UpdateStatusLabel("Impossibile eliminare \n'" + file + "' : \n" + ex.Message, Color.Red);
                    }
                }
            }
        }

        private void EnsureDirectoriesCanBeDeleted(string[] directories)
        {
            foreach (var dir in directories)
            {
                // Paths ending in "UPDATER" are reported and skipped before any delete is tried.
                if (dir.EndsWith("UPDATER", StringComparison.OrdinalIgnoreCase)) // Protegge la cartella "UPDATER" da essere eliminata
                {
                    UpdateStatusLabel("La cartella \n'" + dir + "' \nè protetta e non verrà eliminata", Color.Orange);
                    continue;
                }
                if (Directory.Exists(dir))
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (IOException)
                    {
                        // Chiudi i processi che bloccano i file nella cartella
                        var subFiles = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                        // Files inside the folder are unlocked and deleted one by one before the
                        // single retry; an exception thrown here is not caught by the sibling
                        // catch below and leaves the method.
                        EnsureFilesCanBeDeleted(subFiles);
                        // Riprova ad eliminare dopo aver sbloccato i file
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch (Exception ex)
                        {
                            UpdateStatusLabel("Impossibile eliminare \n'" + dir + "' : \n" + ex.Message, Color.Red);
                        }
                    }
                    catch (Exception ex)
                    {
                        UpdateStatusLabel("Errore durante l'eliminazione della cartella \n'" + dir + "' : \n" + ex.Message, Color.Red);
                    }
                }
            }
        }
        private void CloseProcessesLockingFile(string filePath)
        {
            try
            {
                // Backslashes are doubled and single quotes escaped for the WQL string literal,
                // e.g. C:\a\b.dll becomes C:\\a\\b.dll.
                string query = "SELECT * FROM Win32_Process WHERE Handle IN (SELECT Handle FROM CIM_DataFile WHERE Name = '" + filePath.Replace("\\", "\\\\").Replace("'", "\\'") + "')";
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (var obj in searcher.Get())
                    {
                        try
                        {
                            int processId = Convert.ToInt32(obj["ProcessId"]);
                            var process = Process.GetProcessById(processId);
                            // Kill ends the process at once; a failure for one process is reported
                            // and the loop moves on to the next.
                            process.Kill();
                            UpdateStatusLabel("Il processo di blocco \n'" + filePath + "' \nè stato chiuso.", Color.Orange);
                        }
                        catch (Exception ex)
                        {
                            UpdateStatusLabel("Errore durante la chiusura di un processo : \n" + ex.Message, Color.Red);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures of the query itself, such as WMI being unavailable, end up here.
                UpdateStatusLabel("Errore durante la ricerca del processo di blocco : \n" + ex.Message, Color.Red);
            }
        }

        private void UpdateStatusLabel(string text, Color color)
        {
            // A background caller is marshalled onto the UI thread and blocks until the label is
            // updated; calls already on the UI thread set the label directly.
            if (labelStatus.InvokeRequired)
            {
                labelStatus.Invoke(new Action(() => UpdateStatusLabel(text, color)));
            }
            else
            {
                labelStatus.Text = text;
                
                labelStatus.ForeColor = color;

            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // The path is the same parent-folder executable that UpdateApplication starts; ".." is
            // left for Windows to resolve.
            string loaderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Alien Loader.exe"); // Chemin d'accès à Alien Loader.exe
            try
            {
                Process.Start(loaderPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Errore durante l'avvio del caricatore : \n" + ex.Message);
            }
            // The form closes whether or not the launch worked, and closing the form passed to
            // Application.Run ends the program.
            this.Close();
        }
    }
}
