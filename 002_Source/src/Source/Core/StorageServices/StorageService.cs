/*
 * Reads, writes and deletes files under locations resolved from a game root folder and a data path
 * given at construction. Each operation first goes through GenerateFilePath, which maps the
 * LocationDirectory to a folder and creates that folder if it is missing. Read and Write choose
 * JSON through Newtonsoft.Json or binary through BinaryFormatter, and binary reads pass through
 * StorageBinder, which limits the types that may be rebuilt. Results come back as StorageResponse
 * values holding a StatusCode, a message and, except from Delete, the file path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;

namespace Source.Core.StorageServices
{
    public sealed class StorageService : IStorageService
    {
        /// <summary>
        /// Constants.
        /// </summary>
        private static readonly string FileNotFoundMessage = "File not found.";
        private static readonly string JSONExtension = "json";

        /// <summary>
        /// Instance variables.
        /// </summary>
        private string _gameRootFolder;
        private string _dataPath;

        /// <summary>
        /// Both paths are stored as given; nothing is checked or created until GenerateFilePath
        /// runs.
        /// </summary>
        public StorageService(string gameRootFolder, string dataPath)
        {
            _gameRootFolder = gameRootFolder;
            _dataPath = dataPath;
        }

        /// <summary>
        /// Assets resolve to the data path, PersistentData to the game root, PlayerDataDirectory to
        /// the PlayerData folder and every other location to a folder named after the enum value
        /// under the game root. The parent folder is created as a side effect, so even a read
        /// or existence check leaves directories behind.
        /// </summary>
        public string GenerateFilePath(LocationDirectory directory, string fileName)
        {
            // With root R and file name "save.dat": AppData gives R/AppData/save.dat,
            // PlayerDataDirectory gives R/PlayerData/save.dat and PersistentData gives R/save.dat.
            string dirPath = string.Empty;
            if (directory == LocationDirectory.PersistentData)
            {
                dirPath = _gameRootFolder;
            }
            else if (directory == LocationDirectory.PlayerDataDirectory)
            {
                dirPath = Path.Combine(_gameRootFolder, LocationDirectory.PlayerData.ToString());
            }
            else if (directory != LocationDirectory.Assets)
            {
                dirPath = Path.Combine(_gameRootFolder, directory.ToString());
            }
            else
            {
                dirPath = _dataPath;
            }

            // If fileName is rooted, Path.Combine returns it unchanged and the chosen location is
            // ignored. A name with subfolders, such as "slots/1.dat", places them under the
            // location.
            string filePath = Path.Combine(dirPath, fileName);

            // The folder is taken from the full file path, so subfolders inside fileName are
            // created too; CreateDirectory makes each missing level.
            string jaDirPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(jaDirPath))
            {
                Directory.CreateDirectory(jaDirPath);
            }

            return filePath;
        }

        public bool FileExist(LocationDirectory directory, string fileName)
        {
            return File.Exists(GenerateFilePath(directory, fileName));
        }

        public StorageResponse Read<T>(out T readObject, LocationDirectory directory, string fileName) where T : class
        {
            string filePath = GenerateFilePath(directory, fileName);
            // Starting at null means each return other than Success leaves the caller holding
            // null.
            readObject = default(T);

            // FileExist builds the same path again through GenerateFilePath.
            if (FileExist(directory, fileName))
            {
                // Any name containing "json", such as "save.json" or "jsondata.bin", takes the
                // JSON branch; every other name is read with BinaryFormatter.
                if (!fileName.Contains(JSONExtension))
                {
                    try
                    {
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            var binaryFormater = new BinaryFormatter();
                            // A type the binder rejects throws a SerializationException, and the
                            // catch below turns it into an Error response carrying that message.
                            binaryFormater.Binder = new StorageBinder(typeof(T).Assembly);

                            //grabs the object
                            readObject = (T)binaryFormater.Deserialize(fileStream);

                            return new StorageResponse(StatusCode.Success, string.Empty, filePath);
                        }
                    }
                    catch (Exception e)
                    {
                        return new StorageResponse(StatusCode.Error, e.Message, filePath);
                    }
                }
                else
                {
                    // Exceptions from reading or parsing the text are not caught in this branch,
                    // so they reach the caller.
                    string readText = File.ReadAllText(filePath);

                    readObject = JsonConvert.DeserializeObject<T>(readText);

                    return new StorageResponse(StatusCode.Success, string.Empty, filePath);
                }

            }
            else
            {
                return new StorageResponse(StatusCode.FileNotFound, FileNotFoundMessage, filePath);
            }
        }

        public StorageResponse ReadBytes(out byte[] readBytes, LocationDirectory directory, string fileName)
        {
            string filePath = GenerateFilePath(directory, fileName);
            readBytes = null;

            if (FileExist(directory, fileName))
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The whole file is read into one array sized from the stream length.
                    int length = (int)fileStream.Length;
                    readBytes = new byte[length];

                    int count = 0;
                    // Read may return fewer bytes than asked for, so the offset moves on by each
                    // count. For example, a 10-byte file read as 6 and then 4 bytes ends with
                    // count 10 and length 0.
                    while (length > 0)
                    {
                        int n = fileStream.Read(readBytes, count, length);
                        length -= n;
                        count += n;
                    }
                    return new StorageResponse(StatusCode.Success, string.Empty, filePath);
                }
            }
            else
            {
                return new StorageResponse(StatusCode.FileNotFound, FileNotFoundMessage, filePath);
            }
        }

        /// <summary>
        /// Like Read, this checks only the file name for "json" to choose the format. A type without
        /// [Serializable] falls through to NotSerializable without touching the file.
        /// </summary>
        public StorageResponse Write<T>(T writeObject, LocationDirectory directory, string fileName) where T : class
        {
            string filePath = GenerateFilePath(directory, fileName);

            if (!fileName.Contains(JSONExtension))
            {
                Type type = typeof(T);
                // The check uses the static type T, not the runtime type of writeObject; for
                // example, GameCache passes because it is marked [Serializable].
                if (type.IsSerializable)
                {
                    // FileMode.Create truncates an existing file before serializing, so if
                    // Serialize throws, the file is left empty or partly written.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write))
                    {
                        var binaryFormatter = new BinaryFormatter();
                        try
                        {
                            binaryFormatter.Serialize(fileStream, writeObject);
                        }
                        catch (Exception e)
                        {
                            return new StorageResponse(StatusCode.Error, e.Message, filePath);
                        }

                        // Returning inside the using block still disposes the stream before the
                        // caller gets the response.
                        return new StorageResponse(StatusCode.Success, string.Empty, filePath);
                    }
                }
            }
            else
            {
                // The JSON text overwrites any existing file, and exceptions from writing reach
                // the caller.
                string writeText = JsonConvert.SerializeObject(writeObject);
                File.WriteAllText(filePath, writeText);
                return new StorageResponse(StatusCode.Success, string.Empty, filePath);
            }
            return new StorageResponse(StatusCode.NotSerializable, "Unable to serialize object!", filePath);
        }

        public StorageResponse WriteBytes(byte[] writeBytes, LocationDirectory directory, string fileName)
        {
            string filePath = GenerateFilePath(directory, fileName);

            // Creates or overwrites the file. Nothing is caught here, so any response this method
            // returns is Success.
            File.WriteAllBytes(filePath, writeBytes);
            return new StorageResponse(StatusCode.Success, string.Empty, filePath);
        }

        public StorageResponse Delete(LocationDirectory directory, string fileName)
        {
            // Both responses use the shorter StorageResponse form, which takes no file path.
            if (FileExist(directory, fileName))
            {
                File.Delete(GenerateFilePath(directory, fileName));
                return new StorageResponse(StatusCode.Success);
            }
            else
            {
                return new StorageResponse(StatusCode.FileNotFound, FileNotFoundMessage);
            }
        }

        /// <summary>
        /// BinaryFormatter asks this binder to resolve each type name it finds in the stream.
        /// </summary>
        private sealed class StorageBinder : SerializationBinder
        {
            private readonly Assembly _allowedAssembly;

            public StorageBinder(Assembly allowedAssembly)
            {
                _allowedAssembly = allowedAssembly;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it can't resolve, and that falls through to
                // the throw. Allowed types are those from T's assembly, primitives, enums, string
                // and types whose namespace is exactly System.Collections.Generic, such as
                // List<int>.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type != null && (type.Assembly == _allowedAssembly || type.IsPrimitive || type.IsEnum || type == typeof(string) || type.Namespace == "System.Collections.Generic"))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
    }
}
