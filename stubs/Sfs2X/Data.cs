// Small working replacement of the SmartFox client API: SFSObject and SFSArray keep typed values,
// each with its SmartFox data type code, and write themselves as JSON.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    /// <summary>
    /// The values match SmartFox's own type codes, but SmartFox's other types (byte, short, float,
    /// long and their arrays, among others) are absent from this stub.
    /// </summary>
    public enum SFSDataType
    {
        NULL = 0, BOOL = 1, INT = 4, LONG = 5, DOUBLE = 7, UTF_STRING = 8,
        BYTE_ARRAY = 10, SHORT_ARRAY = 11, INT_ARRAY = 12, UTF_STRING_ARRAY = 16, SFS_ARRAY = 17, SFS_OBJECT = 18
    }

    public class SFSDataWrapper
    {
        public int Type { get; private set; }
        public object Data { get; private set; }

        public SFSDataWrapper(SFSDataType type, object data)
        {
            Type = (int)type;
            Data = data;
        }

        // The value as plain data, for JSON.
        internal object Plain()
        {
            if (Data is ISFSObject o) return o.GetKeys().ToDictionary(k => k, k => o.GetData(k).Plain());
            if (Data is SFSArray a) return a.items.Select(i => i.Plain()).ToList();
            if (Data is ByteArray b) return b.Bytes.Select(x => (int)x).ToList();
            return Data;
        }
    }

    public interface ISFSObject
    {
        void PutBool(string key, bool val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutDouble(string key, double val);
        void PutUtfString(string key, string val);
        void PutByteArray(string key, ByteArray val);
        void PutShortArray(string key, short[] val);
        void PutIntArray(string key, int[] val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSArray(string key, ISFSArray val);
        bool ContainsKey(string key);
        string[] GetKeys();
        SFSDataWrapper GetData(string key);
        bool GetBool(string key);
        int GetInt(string key);
        long GetLong(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        ByteArray GetByteArray(string key);
        short[] GetShortArray(string key);
        int[] GetIntArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSArray GetSFSArray(string key);
        string ToJson();
    }

    public class SFSObject : ISFSObject
    {
        readonly Dictionary<string, SFSDataWrapper> data = new Dictionary<string, SFSDataWrapper>();


        void Put(string key, SFSDataType type, object val) { data[key] = new SFSDataWrapper(type, val); }

        // A missing key gives the type's default value.
        T Get<T>(string key) { return data.TryGetValue(key, out var w) && w.Data is T v ? v : default(T); }

        public void PutBool(string key, bool val) { Put(key, SFSDataType.BOOL, val); }
        public void PutInt(string key, int val) { Put(key, SFSDataType.INT, val); }
        public void PutLong(string key, long val) { Put(key, SFSDataType.LONG, val); }
        public void PutDouble(string key, double val) { Put(key, SFSDataType.DOUBLE, val); }
        public void PutUtfString(string key, string val) { Put(key, SFSDataType.UTF_STRING, val); }
        public void PutByteArray(string key, ByteArray val) { Put(key, SFSDataType.BYTE_ARRAY, val); }
        public void PutShortArray(string key, short[] val) { Put(key, SFSDataType.SHORT_ARRAY, val); }
        public void PutIntArray(string key, int[] val) { Put(key, SFSDataType.INT_ARRAY, val); }
        public void PutUtfStringArray(string key, string[] val) { Put(key, SFSDataType.UTF_STRING_ARRAY, val); }
        public void PutSFSArray(string key, ISFSArray val) { Put(key, SFSDataType.SFS_ARRAY, val); }

        public bool ContainsKey(string key) { return data.ContainsKey(key); }
        public string[] GetKeys() { return data.Keys.ToArray(); }
        public SFSDataWrapper GetData(string key) { return data.TryGetValue(key, out var w) ? w : null; }
        public bool GetBool(string key) { return Get<bool>(key); }
        public int GetInt(string key) { return Get<int>(key); }
        public long GetLong(string key) { return Get<long>(key); }
        public double GetDouble(string key) { return Get<double>(key); }
        public string GetUtfString(string key) { return Get<string>(key); }
        public ByteArray GetByteArray(string key) { return Get<ByteArray>(key); }
        public short[] GetShortArray(string key) { return Get<short[]>(key); }
        public int[] GetIntArray(string key) { return Get<int[]>(key); }
        public string[] GetUtfStringArray(string key) { return Get<string[]>(key); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
        public string ToJson() { return JsonSerializer.Serialize(new SFSDataWrapper(SFSDataType.SFS_OBJECT, this).Plain()); }
    }

    public interface ISFSArray : IEnumerable
    {
        int Count { get; }
        int Size();
        void AddSFSObject(ISFSObject val);
        object GetElementAt(int index);
        ISFSObject GetSFSObject(int index);
        string ToJson();
    }

    /// <summary>
    /// Holds and returns only SFSObjects. SmartFox's array also adds and reads ints, strings and
    /// other typed values by index, which this stub lacks.
    /// </summary>
    public class SFSArray : ISFSArray
    {
        internal readonly List<SFSDataWrapper> items = new List<SFSDataWrapper>();


        public int Count { get { return items.Count; } }
        public int Size() { return items.Count; }
        public void AddSFSObject(ISFSObject val) { items.Add(new SFSDataWrapper(SFSDataType.SFS_OBJECT, val)); }
        public object GetElementAt(int index) { return items[index].Data; }
        public ISFSObject GetSFSObject(int index) { return items[index].Data as ISFSObject; }
        public IEnumerator GetEnumerator() { return items.Select(i => i.Data).GetEnumerator(); }
        public string ToJson() { return JsonSerializer.Serialize(new SFSDataWrapper(SFSDataType.SFS_ARRAY, this).Plain()); }
    }
}
