/*
 * Tests StorageService against a temporary folder tree made for each test instance. The service is
 * built with a "game" root and a "data" root. The tests round-trip a JSON and a binary object,
 * check that a non-[Serializable] class is refused for a .bin name, and check raw bytes through
 * write, exists, read and delete, including the FileNotFound results. Dispose removes the whole
 * tree afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Source.Core.StorageServices;
using Xunit;

namespace Game.Tests.Foundation
{
    public sealed class StorageServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own folder. The
        /// "N" format gives a GUID with no hyphens.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "storage-tests-" + Guid.NewGuid().ToString("N"));
        private readonly StorageService _storage;

        public StorageServiceTests()
        {
            _storage = new StorageService(Path.Combine(_root, "game"), Path.Combine(_root, "data"));
        }

        /// <summary>
        /// xUnit calls this after each test. The recursive delete removes every file the storage
        /// created.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The binary test needs this attribute; without it the write is refused, as
        /// NotSerializable shows.
        /// </summary>
        [Serializable]
        public sealed class Loadout
        {
            public string Name;
            public List<int> Weapons;
        }

        /// <summary>
        /// Has no [Serializable], so writing it to a .bin name must fail with
        /// StatusCode.NotSerializable rather than throw.
        /// </summary>
        public sealed class NotSerializable
        {
            public int Value;
        }

        [Fact]
        public void WritesAndReadsJsonObjects()
        {
            StorageResponse write = _storage.Write(new Loadout { Name = "rush", Weapons = new List<int> { 1, 2 } }, LocationDirectory.PlayerData, "loadout.json");
            StorageResponse read = _storage.Read(out Loadout loadout, LocationDirectory.PlayerData, "loadout.json");

            Assert.Equal(StatusCode.Success, write.Code);
            Assert.Equal(StatusCode.Success, read.Code);
            Assert.Equal("rush", loadout.Name);
            Assert.Equal(new[] { 1, 2 }, loadout.Weapons);
            // PlayerData resolves to a PlayerData subfolder of the "game" root.
            Assert.True(File.Exists(Path.Combine(_root, "game", "PlayerData", "loadout.json")));
        }

        [Fact]
        public void WritesAndReadsBinaryObjects()
        {
            _storage.Write(new Loadout { Name = "snipe", Weapons = new List<int> { 9 } }, LocationDirectory.AppData, "loadout.bin");
            StorageResponse read = _storage.Read(out Loadout loadout, LocationDirectory.AppData, "loadout.bin");

            // The response message is passed as the assertion text, so a failure shows the
            // storage's own explanation.
            Assert.True(read.Code == StatusCode.Success, read.Message);
            Assert.Equal("snipe", loadout.Name);
            Assert.Equal(new[] { 9 }, loadout.Weapons);
        }

        [Fact]
        public void RefusesToWriteATypeThatIsNotSerializableAsBinary()
        {
            StorageResponse write = _storage.Write(new NotSerializable(), LocationDirectory.AppData, "value.bin");

            Assert.Equal(StatusCode.NotSerializable, write.Code);
        }

        [Fact]
        public void WritesReadsDeletesBytesAndTellsWhetherAFileExists()
        {
            byte[] bytes = { 1, 2, 3, 250 };
            _storage.WriteBytes(bytes, LocationDirectory.Assets, "blob.dat");

            Assert.True(_storage.FileExist(LocationDirectory.Assets, "blob.dat"));
            // Assets resolves directly to the "data" root, with no subfolder.
            Assert.True(File.Exists(Path.Combine(_root, "data", "blob.dat")));
            Assert.Equal(StatusCode.Success, _storage.ReadBytes(out byte[] read, LocationDirectory.Assets, "blob.dat").Code);
            Assert.Equal(bytes, read);

            Assert.Equal(StatusCode.Success, _storage.Delete(LocationDirectory.Assets, "blob.dat").Code);
            Assert.False(_storage.FileExist(LocationDirectory.Assets, "blob.dat"));
            // Deleting a file that is already gone reports FileNotFound instead of throwing.
            Assert.Equal(StatusCode.FileNotFound, _storage.Delete(LocationDirectory.Assets, "blob.dat").Code);
            Assert.Equal(StatusCode.FileNotFound, _storage.ReadBytes(out read, LocationDirectory.Assets, "blob.dat").Code);
            // A failed read sets the out buffer to null instead of leaving the earlier array in
            // it.
            Assert.Null(read);
        }
    }
}
