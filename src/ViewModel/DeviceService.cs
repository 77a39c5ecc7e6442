using System;
using System.IO;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(dorsario._1.ViewModel.DeviceService))]
namespace dorsario._1.ViewModel
{
    /// <summary>
    /// The device identifier is a random id made on first use and kept beside the credentials,
    /// as Android keeps its ANDROID_ID.
    /// </summary>
    public class DeviceService : IDevice
    {
        public string GetIdentifier()
        {
            string path = Path.Combine(CredentialsService.Folder, "device-id");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(CredentialsService.Folder);
                File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16));
            }
            return File.ReadAllText(path);
        }

        public string getMsg(byte[] bytes) => Encoding.UTF8.GetString(bytes);
    }
}
