/*
 * Keeps named values as a packed byte list, and writes that list to a file or reads it back. Each
 * Set turns its value into bytes (text through UTF-8 or ASCII, numbers through CoreAnsiText) and
 * appends one item to Data at offset Size. Nothing is ever replaced, so setting a key again adds a
 * new item; Get scans every item from the start and reads the last one for that key. The typed Get
 * overloads all go through the byte Get and return their defaults when the key is missing.
 * SaveCore writes a 16-byte name, Size and NumberOfItem, then Size bytes of Data, and LoadCore
 * reads that layout back.
 */
using System;
using System.Text;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.String;

namespace BRANENO.Lib.Argument {
    public partial class CoreArgument {
        public const int SIZE_KEY_MAX = 256;
        public const int SIZE_VAL_MAX = 32768;
        /// <summary>
        /// Equals the 16-byte name plus the two Int32 values that SaveCore writes before the items.
        /// </summary>
        public const int SIZE_HEADER = 24;

        /// <summary>
        /// Starts at 256 bytes and only ever grows; Size, not Data.Length, marks where the items
        /// end.
        /// </summary>
        public byte[] Data = new byte[SIZE_KEY_MAX];
        public int Size, NumberOfItem;

        /// <summary>
        /// Empties the list by resetting the counters only; the old bytes stay in Data until the
        /// next Set writes over them.
        /// </summary>
        public void SetStart() {
            Size = NumberOfItem = 0;
        }
        public void Set(string key, string val, bool isUnicode = false) {
            // A null value stores nothing.
            if (val != null) {
                byte[] buf;
                if (isUnicode) {
                    buf = Encoding.GetEncoding("utf-8").GetBytes(val);
                } else {
                    buf = Encoding.GetEncoding("us-ascii").GetBytes(val);
                }
                Set(key, buf);
            }
        }
        public void Set(string key, int val) {
            byte[] buf = new byte[64];
            CoreAnsiText.IntToString(buf, val);
            Set(key, buf);
        }
        public void Set(string key, uint val) {
            byte[] buf = new byte[64];
            // Values above int.MaxValue are written as the int with the same bits, and Get(key,
            // uint) casts them back.
            CoreAnsiText.IntToString(buf, (int)val);
            Set(key, buf);
        }
        public void Set(string key, double val) {
            byte[] buf = new byte[64];
            CoreAnsiText.DoubleToString(buf, val);
            Set(key, buf);
        }
        public void Set(string key, byte[] val, int lenVal = 0) {
            int lenKey, lenBuf;
            byte[] bufkey = new byte[SIZE_KEY_MAX];
            Array.Clear(bufkey, 0, SIZE_KEY_MAX);
            CoreAnsiText.SetString(bufkey,key);
            lenKey = CoreAnsiText.Length(bufkey, SIZE_KEY_MAX);
            // With no length given, the value length comes from CoreAnsiText.Length, with
            // SIZE_VAL_MAX passed as its limit.
            if (lenVal <= 0) {
                lenBuf = CoreAnsiText.Length(val, SIZE_VAL_MAX, 0);
            } else {
                lenBuf = lenVal;
            }
            // An empty key or value stores nothing and leaves both counters unchanged.
            if (lenKey <= 0 || lenBuf <= 0) return;
            // For example, key "abc" with value "12" takes 4 + 3 + 2 = 9 bytes.
            int size = 4 + lenKey + lenBuf;
            unsafe {
                if (Size + size >= Data.Length) {
                    // Grows Data to exactly the new end of the list.
                    Array.Resize(ref Data, Size + size);
                }
                fixed (byte* p = &Data[0], bufkeyp = &bufkey[0], bufvalp = &val[0]) {
                    int i;
                    byte* b = p + Size;
                    *(short*)b = (short)lenKey;
                    b += 2;
                    *(short*)b = (short)lenBuf;
                    b += 2;
                    for (i = 0; i < lenKey; i++) {
                        *b++ = bufkeyp[i];
                    }
                    for (i = 0; i < lenBuf; i++) {
                        *b++ = bufvalp[i];
                    }
                }
            }
            Size += size;
            NumberOfItem++;
        }
        public void Get(string key, string defaults, out string result, int maxlen = 0, bool isUnicode = false) {
            if (maxlen <= 0) {
                maxlen = SIZE_KEY_MAX;
            }
            // One byte more than maxlen, so the byte Get always has room to end the value with a
            // 0.
            byte[] bufval = new byte[maxlen+1];
            byte[] buf = new byte[maxlen+1];
            // buf is all zeros and serves only as the byte default; on a miss the result is set to
            // defaults anyway.
            if (Get(key, buf, bufval, maxlen)) {
                if (isUnicode) {
                    result = Encoding.GetEncoding("utf-8").GetString(bufval, 0, maxlen);
                } else {
                    result = Encoding.GetEncoding("us-ascii").GetString(bufval, 0, maxlen);
                }
            } else {
                result = defaults;
            }
            // The decoded text spans all maxlen bytes, so it is cut at the first 0, which is the
            // end of the value; a value that holds a 0 byte is also cut there.
            int c = result.IndexOf('\0');
            if (c >= 0) {
                result = result.Substring(0, c);
            }
        }
        public int Get(string key, int defaults) {
            byte[] buf = new byte[64];
            // buf is both default and result, so the byte Get copies no default; a value of 64
            // bytes or more fills buf with no ending 0.
            if (Get(key, buf, buf)) {
                return CoreAnsiText.StringToInt(buf);
            } else {
                return defaults;
            }
        }
        public uint Get(string key, uint defaults) {
            byte[] buf = new byte[64];
            if (Get(key, buf, buf)) {
                return (uint)CoreAnsiText.StringToInt(buf);
            } else {
                return defaults;
            }
        }
        public double Get(string key, double defaults) {
            byte[] buf = new byte[64];
            if (Get(key, buf, buf)) {
                return CoreAnsiText.StringToDouble(buf);
            } else {
                return defaults;
            }
        }
        // reads the value of key into result (at most maxlen bytes; 0 or less: result's length)
        // and ends it with a 0 where result has room; an item is [short key length][short value
        // length][key][value] as Set writes it, and a key set twice reads as its last value.
        // A key not found copies def into result (as far as both go) and gives false.
        public bool Get(string key, byte[] def, byte[] result, int maxlen = 0) {
            if (maxlen <= 0 || maxlen > result.Length) {
                maxlen = result.Length;
            }
            byte[] bufkey = new byte[SIZE_KEY_MAX];
            CoreAnsiText.SetString(bufkey, key);
            int lenKey = CoreAnsiText.Length(bufkey, SIZE_KEY_MAX);
            int found = -1, lenFound = 0;
            int pos = 0;
            while (pos + 4 <= Size) {
                int lk = BitConverter.ToUInt16(Data, pos);
                int lv = BitConverter.ToUInt16(Data, pos + 2);
                int p = pos + 4;
                // An item whose lengths run past Size ends the scan, and the items before it still
                // count.
                if (p + lk + lv > Size) {
                    break;
                }
                if (lk == lenKey) {
                    int i = 0;
                    while (i < lk && Data[p + i] == bufkey[i]) {
                        i++;
                    }
                    // The scan goes on after a match, so a later item with the same key replaces
                    // found.
                    if (i == lk) {
                        found = p + lk;
                        lenFound = lv;
                    }
                }
                pos = p + lk + lv;
            }
            if (found < 0) {
                // When def and result are the same array, there is nothing to copy.
                if (def != null && def != result) {
                    Array.Copy(def, result, Math.Min(maxlen, def.Length));
                }
                return false;
            }
            int len = Math.Min(lenFound, maxlen);
            Array.Copy(Data, found, result, 0, len);
            if (len < result.Length) {
                result[len] = 0;
            }
            return true;
        }
        public bool Load(string filename) {
            var d = new CoreFileDT();
            if (!d.Load(filename)) return false;
            return LoadCore(d.FileData);
        }
        public bool Save(string filename) {
            var d = new CoreFileDT();
            SaveCore(d.FileData);
            return d.Save(filename);
        }
        public bool LoadCore(File.CoreFileData filedata) {
            // SaveCore's SetName keeps 15 letters and a 0 in its 16 bytes: check those 15
            if (!filedata.CheckID("BRANENO Argumen", 0)) return false;
            filedata.InitPointer(16);
            int size = filedata.GetInt32();
            int numberOfItem = filedata.GetInt32();
            // Each item has at least a 4-byte header, so a count above size / 4 rejects the data.
            if (size < 0 || numberOfItem < 0 || numberOfItem > size / 4) return false;
            // Data only grows here; any bytes past Size are ignored.
            if (size > Data.Length) Array.Resize(ref Data, size);
            Size = size;
            NumberOfItem = numberOfItem;
            filedata.GetByteArray(Data, Size);
            return true;
        }
        public void SaveCore(File.CoreFileData filedata) {
            filedata.InitPointer(0);
            filedata.SetName("BRANENO Argument", 16);
            filedata.SetInt32(Size);
            filedata.SetInt32(NumberOfItem);
            filedata.SetByteArray(Data, Size);
        }

    }
}
