// Stand-in for the EasyStorage library (save devices on top of XNA Storage and GamerServices),
// which cannot be had for MonoGame. The one local device is a folder: each container is a folder
// under ROTOR_SAVE_DIR, or else under the user's local data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);
    public delegate void SaveCompletedEventHandler(object sender, FileActionCompletedEventArgs args);
    public delegate void LoadCompletedEventHandler(object sender, FileActionCompletedEventArgs args);

    public enum SaveDeviceEventResponse
    {
        Nothing,
        Prompt,
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
        public PlayerIndex? PlayerToPrompt { get; set; }
    }

    public class FileActionCompletedEventArgs : EventArgs
    {
        public FileActionCompletedEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    public class PlayerSaveDevice : IGameComponent
    {
        // The local folder can be neither cancelled nor unplugged, and nothing loads
        // asynchronously, so only SaveCompleted is ever raised.
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event SaveCompletedEventHandler SaveCompleted;
        public event LoadCompletedEventHandler LoadCompleted;

        public PlayerSaveDevice(PlayerIndex player)
        {
        }

        public bool IsReady { get; private set; }

        public void Initialize()
        {
        }

        public void PromptForDevice()
        {
            IsReady = true;
        }

        static string FilePath(string containerName, string fileName)
        {
            string root = Environment.GetEnvironmentVariable("ROTOR_SAVE_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RotorGame");
            return Path.Combine(root, containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return IsReady && File.Exists(FilePath(containerName, fileName));
        }

        public bool Save(string containerName, string fileName, FileAction saveAction)
        {
            if (!IsReady)
                return false;
            string path = FilePath(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
                saveAction(stream);
            return true;
        }

        public bool Load(string containerName, string fileName, FileAction loadAction)
        {
            if (!FileExists(containerName, fileName))
                return false;
            using (FileStream stream = File.OpenRead(FilePath(containerName, fileName)))
                loadAction(stream);
            return true;
        }

        /// <summary>
        /// Saves on a worker thread and reports the outcome through SaveCompleted.
        /// </summary>
        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    Save(containerName, fileName, saveAction);
                }
                catch (Exception e)
                {
                    error = e;
                }
                if (SaveCompleted != null)
                    SaveCompleted(this, new FileActionCompletedEventArgs(error));
            });
        }
    }
}
