/*
 * Runs the library end to end once from five command-line arguments: the Spaces storage URL, the
 * presign URL, a session id, a local file and a JSON object of console parameters. The JSON
 * becomes a SetupData with its MsraConfig attached and is printed. Then the file's drive root and
 * every entry in the file's folder are listed. Finally the file is uploaded under the session id,
 * and the returned key is downloaded again to a fresh name beside the original.
 */
using log4net.Config;
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using TeldeDor.DataClasses;
using TeldeDor.FileSharing;

namespace TeldeDor.Example
{
    /// <summary>
    /// Runs every job of the library once:
    /// dotnet run --project example -- SPACES_URL PRESIGN_URL SESSION_ID FILE 'CONSOLE_PARAMS_JSON'
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            BasicConfigurator.Configure();

            JsonObject consoleParams = JsonNode.Parse(args[4]).AsObject();
            SetupData setup = JsonSerializer.Deserialize<SetupData>(consoleParams);
            // The MsraConfig is read separately from the same JSON by its msra- keys rather than
            // by the plain deserialization on the line above.
            setup.MsraConfig = MsraConfig.CreateFromConsoleParams(consoleParams);
            Console.WriteLine(setup);

            FileInfo file = new FileInfo(args[3]);
            // The drive comes first, from the root of the file's full path. Then each entry of the
            // file's own folder follows, the file itself included.
            Print(new FileSystemObject(new DriveInfo(Path.GetPathRoot(file.FullName))));
            foreach (FileSystemInfo entry in file.Directory.EnumerateFileSystemInfos())
            {
                Print(new FileSystemObject(entry));
            }

            SpacesService spaces = new SpacesService(new Uri(args[0]), new Uri(args[1]));
            string key = await spaces.UploadFile(file, args[2], progress => Console.WriteLine(progress));
            Console.WriteLine(key);

            // The uploaded file still exists here, so this yields a numbered name such as "name
            // (1).ext" and the download never overwrites the source.
            FileInfo target = new FileInfo(FileSystemHelper.NextAvailableFilename(file.FullName));
            await spaces.DownloadFile(key, target, progress => Console.WriteLine(progress));
            Console.WriteLine(target.FullName);
        }

        private static void Print(FileSystemObject entry)
        {
            Console.WriteLine($"{entry.Name}\t{entry.Type}\t{entry.Size}\t{entry.Hidden}");
        }
    }
}
