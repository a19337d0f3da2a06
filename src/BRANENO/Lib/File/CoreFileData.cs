/*
 * Holds a byte buffer with a read/write cursor, plus an in-memory cache of named byte blobs. Get
 * methods read at Pointer and advance it; if the read would pass the end of Data, they return 0 or
 * nothing and leave Pointer unchanged. Set methods grow Data to fit and advance without touching
 * Size. Alloc and LoadCache set Size as the logical length, which can be shorter than Data. The
 * cache packs all blobs back to back in CacheData, with CacheIndex, CacheLength and CacheName kept
 * in parallel.
 */
using System;

using BRANENO.Lib.String;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.File {
	public class CoreFileData {
		public byte[] Data = new byte[16];
		byte[] CacheData = new byte[256];
		string[] CacheName = new string[32];
		int[] CacheIndex = new int[32];
		int[] CacheLength = new int[32];

		public int Size;
		public int Pointer;
		public int NumberOfCache = 0;
		public int SizeOfCache = 0;

		public void Alloc(int size) {
			this.Size = size;
			// Data only grows, so bytes past Size may remain from earlier contents.
			if (this.Size > Data.Length)
				System.Array.Resize(ref this.Data, this.Size);
		}
		public void InitPointer(int offset = 0) {
			// A negative offset starts at 0.
			this.Pointer = CoreMath.Max(0, offset);
		}
		public void SeekPointer(int size) {
			this.Pointer += size;
		}

		public bool CheckID(string id, int offset) {
			byte[] s = new byte[256];
			// id goes through CoreAnsiText into a 256-byte buffer, and that many bytes are
			// compared with Data from offset; Pointer is neither used nor moved.
			CoreAnsiText.SetString(s, id);
			int l = CoreAnsiText.Length(s);
			return CoreAnsiText.Equal(this.Data, s, l, offset);
		}

		public void GetName(out string name, int size) {
			if (this.Pointer + size > this.Data.Length) {
				name = "";
				return;
			}
			CoreAnsiText.GetString(out name, this.Data, size, this.Pointer);
			this.Pointer += size;
		}

		public unsafe byte GetByte() {
			if (this.Pointer + 1 > this.Data.Length) {
				return 0;
			}
			byte val;
			fixed (byte* ptr = &this.Data[0]) {
				val = *(ptr + this.Pointer);
			}
			this.Pointer += 1;

			return val;
		}

		public unsafe int GetInt32() {
			if (this.Pointer + 4 > this.Data.Length) {
				return 0;
			}
			int val;
			fixed (byte* ptr = &this.Data[0]) {
				// The int is read in the platform's native byte order, matching SetInt32.
				val = *(int*)(ptr + this.Pointer);
			}
			this.Pointer += 4;

			return val;
		}

		public void GetByteArray(byte[] array, int size, int offset = 0) {
			if (this.Pointer + size > this.Data.Length) {
				return;
			}
			System.Array.Copy(this.Data, this.Pointer, array, offset, size);
			this.Pointer += size;
		}

		public void SetName(string name, int size) {
			// The field is always size bytes long, and shorter names are padded with zero bytes.
			byte[] tmp = new byte[size];
			System.Array.Clear(tmp, 0, size);
			CoreAnsiText.SetString(tmp, name);
			if (this.Pointer + size > this.Data.Length) {
				// Data grows exactly to the end of the write. Size stays as it was, and Save
				// relies on this when Size is 0.
				System.Array.Resize(ref this.Data, this.Pointer + size);
			}
			for (int i = 0; i < size; i++) {
				this.Data[this.Pointer + i] = tmp[i];
			}
			this.Pointer += size;
		}

		public unsafe void SetByte(byte val) {
			if (this.Pointer + 1 > this.Data.Length) {
				System.Array.Resize(ref this.Data, this.Pointer + 1);
			}
			fixed (byte* ptr = &this.Data[0]) {
				*(ptr + this.Pointer) = val;
			}
			this.Pointer += 1;
		}

		public unsafe void SetInt32(int val) {
			if (this.Pointer + 4 > this.Data.Length) {
				System.Array.Resize(ref this.Data, this.Pointer + 4);
			}

			fixed (byte* ptr = &this.Data[0]) {
				*(int*)(ptr + this.Pointer) = val;
			}
			this.Pointer += 4;
		}

		public void SetByteArray(byte[] array, int size, int offset = 0) {
			if (this.Pointer + size > this.Data.Length) {
				System.Array.Resize(ref this.Data, this.Pointer + size);
			}
			System.Array.Copy(array, offset, this.Data, this.Pointer, size);
			this.Pointer += size;
		}

		public void AddIntoCache(string filename) {
			AddIntoCache(filename, this.Data, this.Size);
		}

		public void AddIntoCache(string filename, byte[] data, int size) {
			// Empty data is not cached, and an existing name is left as it is; ModifyCache
			// replaces an entry.
			if (size <= 0) {
				return;
			}

			for (int i = 0; i < this.NumberOfCache; i++) {
				// Names are compared here with CompareTo, which is culture- and case-sensitive,
				// while LoadCache ignores case.
				if (this.CacheName[i].CompareTo(filename) == 0) {
					return;
				}
			}

			if (NumberOfCache + 1 > this.CacheName.Length) {
				System.Array.Resize(ref this.CacheName, this.NumberOfCache + 32);
				System.Array.Resize(ref this.CacheIndex, this.NumberOfCache + 32);
				System.Array.Resize(ref this.CacheLength, this.NumberOfCache + 32);
			}
			if (this.SizeOfCache + size > this.CacheData.Length) {
				System.Array.Resize(ref this.CacheData, this.SizeOfCache + size);
			}
			// The bytes are copied, so later changes to data leave the entry as it was.
			System.Array.Copy(data, 0, this.CacheData, this.SizeOfCache, size);
			this.CacheName[this.NumberOfCache] = filename;
			this.CacheIndex[this.NumberOfCache] = this.SizeOfCache;
			this.CacheLength[this.NumberOfCache] = size;
			this.SizeOfCache += size;
			this.NumberOfCache++;
		}

		public void ModifyCache(string filename) {
			ModifyCache(filename, this.Data, this.Size);
		}

		public void ModifyCache(string filename, byte[] data, int size) {
			// Unknown names are ignored. Otherwise the whole cache is rebuilt with the new bytes
			// in place: entries of 10, 20 and 5 bytes, with the second changed to 30, get offsets
			// 0, 10 and 40 in a 45-byte cache.
			int pos = -1;
			for (int i = 0; i < this.NumberOfCache; i++) {
				if (this.CacheName[i].CompareTo(filename) == 0) {
					pos = i;
					break;
				}
			}
			if (pos >= 0) {
				int dataSrc, size2;
				int range = size - this.CacheLength[pos];
				byte[] newCache = new byte[this.SizeOfCache + range];
				int[] newCacheIndex = new int[this.NumberOfCache];
				int[] newCacheLength = new int[this.NumberOfCache];

				dataSrc = 0;
				for (int i = 0; i < this.NumberOfCache; i++) {
					if (i == pos) {
						size2 = size;
						System.Array.Copy(data, 0, newCache, dataSrc, size2);
					}
					else {
						size2 = this.CacheLength[i];
						System.Array.Copy(this.CacheData, this.CacheIndex[i], newCache, dataSrc, size2);
					}
					newCacheIndex[i] = dataSrc;
					newCacheLength[i] = size2;
					dataSrc += size2;
				}

				this.CacheData = newCache;
				this.CacheIndex = newCacheIndex;
				this.CacheLength = newCacheLength;
				this.SizeOfCache = dataSrc;
			}
		}

		public bool LoadCache(string filename) {
			for (int i = 0; i < this.NumberOfCache; i++) {
				if (string.Compare(filename, this.CacheName[i], System.StringComparison.OrdinalIgnoreCase) == 0) {
					// Size becomes the entry length; Pointer is not reset.
					this.Size = this.CacheLength[i];
					if (this.Size > Data.Length) {
						System.Array.Resize(ref this.Data, this.Size);
					}
					System.Array.Copy(this.CacheData, this.CacheIndex[i], this.Data, 0, this.Size);
					return true;
				}
			}
			return false;
		}
	}
}
