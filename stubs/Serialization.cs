// Stand-in for the game's API: the binary save writer and reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace Mafi.Serialization
{
    /// <summary>Writes a save: the version, then plain values, object references and, after them,
    /// the data queued for each object.</summary>
    public sealed class BlobWriter
    {
        public const int SaveVersion = 1;
        private readonly BinaryWriter m_writer;
        private readonly List<object> m_objects = new List<object>();
        private readonly Queue<Action> m_dataQueue = new Queue<Action>();

        public BlobWriter(Stream stream)
        {
            m_writer = new BinaryWriter(stream);
            m_writer.Write(SaveVersion);
        }

        public void WriteInt(int value) => m_writer.Write(value);
        public void WriteBool(bool value) => m_writer.Write(value);
        public void WriteString(string value) => m_writer.Write(value);

        /// <summary>Writes 0 for null, else the object's number. True at its first sight only,
        /// when its data must be written.</summary>
        public bool TryStartClassSerialization<T>(T value) where T : class
        {
            if (value == null)
            {
                WriteInt(0);
                return false;
            }
            int index = m_objects.FindIndex(seen => ReferenceEquals(seen, value));
            if (index >= 0)
            {
                WriteInt(index + 1);
                return false;
            }
            m_objects.Add(value);
            WriteInt(m_objects.Count);
            return true;
        }

        public void EnqueueDataSerialization(object value, Action<object, BlobWriter> serializeData) =>
            m_dataQueue.Enqueue(() => serializeData(value, this));

        /// <summary>Writes the queued data, including data queued while writing it.</summary>
        public void FinishSerialization()
        {
            while (m_dataQueue.Count > 0)
            {
                m_dataQueue.Dequeue()();
            }
            m_writer.Flush();
        }
    }

    /// <summary>Reads what <see cref="BlobWriter"/> wrote, in the same order.</summary>
    public sealed class BlobReader
    {
        private readonly BinaryReader m_reader;
        private readonly List<object> m_objects = new List<object>();
        private readonly Queue<Action> m_dataQueue = new Queue<Action>();
        private readonly List<Action> m_initsAfterLoad = new List<Action>();

        public BlobReader(Stream stream, DependencyResolver resolver)
        {
            m_reader = new BinaryReader(stream);
            Resolver = resolver;
            SaveVersion = m_reader.ReadInt32();
        }

        public int SaveVersion { get; }
        public DependencyResolver Resolver { get; }

        public int ReadInt() => m_reader.ReadInt32();
        public bool ReadBool() => m_reader.ReadBoolean();
        public string ReadString() => m_reader.ReadString();

        /// <summary>True at the object's first sight only, when it is created, without running a
        /// constructor, for its data to fill; else gives null or the object read before.</summary>
        public bool TryStartClassDeserialization<T>(out T value) where T : class
        {
            int number = ReadInt();
            if (number <= m_objects.Count)
            {
                value = number == 0 ? null : (T)m_objects[number - 1];
                return false;
            }
            value = (T)FormatterServices.GetUninitializedObject(typeof(T));
            m_objects.Add(value);
            return true;
        }

        public void EnqueueDataDeserialization(object value, Action<object, BlobReader> deserializeData) =>
            m_dataQueue.Enqueue(() => deserializeData(value, this));

        public void RegisterInitAfterLoad<T>(T value, string methodName, InitPriority priority)
        {
            MethodInfo method = typeof(T).GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m_initsAfterLoad.Add(() => method.Invoke(value, new object[] { SaveVersion, Resolver }));
        }

        /// <summary>Reads the queued data, then runs the methods registered to init after load.</summary>
        public void FinishLoading()
        {
            while (m_dataQueue.Count > 0)
            {
                m_dataQueue.Dequeue()();
            }
            m_initsAfterLoad.ForEach(init => init());
        }
    }
}
