/*
 * Keeps a list of DeletedBelegViewModel objects in one JSON file under the local application data
 * folder, and can write, read back or delete it. Each method does its file work synchronously
 * before returning its task, and failures become false or null instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using peltanix;
using PCLStorage;
using Newtonsoft.Json;
using System.IO;

namespace peltanix
{
    public class LocalBelegService : ILocalBelegService
    {
        private string fileName = "localBelege.json";

        /// <summary>
        /// False both when no file exists and when deleting throws, so callers cannot tell the two
        /// apart.
        /// </summary>
        public async Task<bool> DeleteData()
        {
            string path = GetFilePath();
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Null when the file is missing, unreadable or not parseable; a file holding the JSON
        /// literal null also yields null.
        /// </summary>
        public async Task<List<DeletedBelegViewModel>> GetBelege()
        {
            string path = GetFilePath();
            if (File.Exists(path))
            {
                try
                {
                    var jsonString = File.ReadAllText(path);
                    return JsonConvert.DeserializeObject<List<DeletedBelegViewModel>>(jsonString);
                }
                catch
                {
                    return null;
                }                
            }
            return null;
        }

        /// <summary>
        /// Replaces the whole file with the serialized list; a null list is written as the JSON
        /// literal null.
        /// </summary>
        public async Task<bool> SaveToJson(List<DeletedBelegViewModel> belege)
        {
            var path = GetFilePath();
            try
            {
                var jsonString = JsonConvert.SerializeObject(belege);
                File.WriteAllText(path, jsonString);
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
            
        }

        private string GetFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }
    }
}
