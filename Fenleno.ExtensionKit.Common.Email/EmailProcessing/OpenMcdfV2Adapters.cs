// Stands in for the OpenMcdf 2.x classes EmailFileParser was written against (CompoundFile, CFStorage,
// CFStream, CFItem): only the members it calls, handing on to the served OpenMcdf 3.x (RootStorage, Storage).
using System;
using System.IO;

namespace Fenleno.ExtensionKit.Common.Email.EmailProcessing
{
	/// <summary>
	/// Exposes an OpenMcdf compound file through a few small classes. CompoundFile opens the root
	/// storage over the caller's stream and exposes it as a CFStorage. A CFStorage walks its
	/// entries as CFItem values, opens child storages and reads streams through CFStream. Disposing
	/// CompoundFile closes the root but leaves the stream open.
	/// </summary>
	internal sealed class CompoundFile : IDisposable
	{
		private readonly OpenMcdf.RootStorage _root;

		public CompoundFile(Stream stream)
		{
			_root = OpenMcdf.RootStorage.Open(stream, OpenMcdf.StorageModeFlags.LeaveOpen);
			RootStorage = new CFStorage(_root, true);
		}

		public CFStorage RootStorage { get; }

		public void Dispose() => _root.Dispose();
	}

	internal sealed class CFStorage
	{
		private readonly OpenMcdf.Storage _storage;

		public CFStorage(OpenMcdf.Storage storage, bool isRoot)
		{
			_storage = storage;
			IsRoot = isRoot;
		}

		public bool IsRoot { get; }

		public void VisitEntries(Action<CFItem> action, bool recursive)
		{
			foreach (var entry in _storage.EnumerateEntries())
			{
				// Every entry that is not a storage, streams included, gets IsStorage false.
				var item = new CFItem(entry.Name, entry.Type == OpenMcdf.EntryType.Storage);
				action(item);
				if (recursive && item.IsStorage)
				{
					// The child storage is reopened by name and visited depth first, so the action
					// sees each storage before its contents.
					GetStorage(entry.Name).VisitEntries(action, true);
				}
			}
		}

		public CFStorage GetStorage(string name) => new CFStorage(_storage.OpenStorage(name), false);

		/// <summary>
		/// A missing stream yields null instead of an exception.
		/// </summary>
		public CFStream TryGetStream(string name) => _storage.TryOpenStream(name, out var stream) ? new CFStream(stream) : null;
	}

	internal sealed class CFStream
	{
		private readonly OpenMcdf.CfbStream _stream;

		public CFStream(OpenMcdf.CfbStream stream) => _stream = stream;

		public byte[] GetData()
		{
			using (var memory = new MemoryStream())
			{
				// Rewinding first lets repeated GetData calls each return the whole stream.
				_stream.Position = 0;
				_stream.CopyTo(memory);
				return memory.ToArray();
			}
		}
	}

	internal sealed class CFItem
	{
		public CFItem(string name, bool isStorage)
		{
			Name = name;
			IsStorage = isStorage;
		}

		public string Name { get; }

		public bool IsStorage { get; }
	}
}
