// Stand-in for Xbim (no registry serves it): the in-memory IFC model, its instances and transactions, for the IFC export and import.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc2x3.ActorResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.XbimExtensions.Interfaces;

namespace Xbim.Common
{
    public delegate void InitProperties<in T>(T entity);
}

namespace Xbim.XbimExtensions
{
    public enum ProjectUnits { SIUnitsUK }
}

namespace Xbim.XbimExtensions.Interfaces
{
    /// <summary>
    /// Base of every IFC entity: its #label in the model's file.
    /// </summary>
    public abstract class XbimInstance
    {
        public int EntityLabel { get; internal set; }

        internal IO.XbimModel Model { get; set; }
    }
}

namespace Xbim.IO
{
    public enum XbimDBAccess { ReadWrite }

    public enum XbimStorageType { IFC }

    /// <summary>
    /// The model's entities in label order.
    /// </summary>
    public class XbimInstanceCollection : IEnumerable<XbimInstance>
    {
        internal readonly SortedList<int, XbimInstance> Items = new SortedList<int, XbimInstance>();
        private readonly XbimModel model;

        internal XbimInstanceCollection(XbimModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// The entity with this label, or null.
        /// </summary>
        public XbimInstance this[int label] => Items.TryGetValue(label, out var e) ? e : null;

        /// <summary>
        /// A new entity under the next label; an IfcRoot gets a new GlobalId and the model's owner history.
        /// </summary>
        public T New<T>(InitProperties<T> init = null) where T : XbimInstance, new()
        {
            var e = Add(new T(), Items.Count == 0 ? 1 : Items.Keys[Items.Count - 1] + 1);
            if (e is IfcRoot root)
            {
                root.GlobalId = NewGlobalId();
                root.OwnerHistory = model.OwnerHistory;
            }
            init?.Invoke(e);
            return e;
        }

        internal T Add<T>(T e, int label) where T : XbimInstance
        {
            e.EntityLabel = label;
            e.Model = model;
            Items.Add(label, e);
            return e;
        }

        public IEnumerator<XbimInstance> GetEnumerator() => Items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The 128 bits of a new Guid in the 22 characters of IFC base 64: 2 bits, then 21 times 6 bits.
        /// </summary>
        private static string NewGlobalId()
        {
            const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
            var b = Guid.NewGuid().ToByteArray();
            var s = new char[22];
            for (int i = 0, bit = 0; i < 22; i++)
            {
                var v = 0;
                for (var k = i == 0 ? 2 : 6; k > 0; k--, bit++)
                    v = v * 2 + (b[bit / 8] >> (7 - bit % 8) & 1);
                s[i] = Digits[v];
            }
            return new string(s);
        }
    }

    /// <summary>
    /// Tracks the entities created since it began. Disposed without Commit, it removes them again;
    /// changes to older entities are neither tracked nor undone.
    /// </summary>
    public class XbimReadWriteTransaction : IDisposable
    {
        private readonly SortedList<int, XbimInstance> items;
        private readonly int start;
        private bool committed;

        internal XbimReadWriteTransaction(SortedList<int, XbimInstance> items)
        {
            this.items = items;
            start = items.Count;
        }

        public IEnumerable<XbimInstance> Modified()
        {
            for (var i = start; i < items.Count; i++)
                yield return items.Values[i];
        }

        public void Commit() => committed = true;

        public void Dispose()
        {
            while (!committed && items.Count > start)
                items.RemoveAt(items.Count - 1);
        }
    }

    public class XbimModel : IDisposable
    {
        public XbimModel()
        {
            Instances = new XbimInstanceCollection(this);
        }

        public XbimInstanceCollection Instances { get; }

        public XbimInstanceCollection InstancesLocal => Instances;

        /// <summary>
        /// A path only: the stand-in keeps the model in memory and makes no database file.
        /// </summary>
        public string DatabaseName { get; private set; }

        public IfcPersonAndOrganization DefaultOwningUser { get; private set; }

        public IfcApplication DefaultOwningApplication { get; private set; }

        /// <summary>
        /// The owner history every new IfcRoot gets.
        /// </summary>
        internal IfcOwnerHistory OwnerHistory { get; private set; }

        public IfcProject IfcProject => Instances.OfType<IfcProject>().FirstOrDefault();

        /// <summary>
        /// A new model holding the default owning user and application and their owner history.
        /// </summary>
        public static XbimModel CreateModel(string dbName, XbimDBAccess access)
        {
            var m = new XbimModel { DatabaseName = Path.Combine(Path.GetTempPath(), dbName + ".xbim") };
            var i = m.Instances;
            m.DefaultOwningUser = i.New<IfcPersonAndOrganization>(u =>
            {
                u.ThePerson = i.New<IfcPerson>();
                u.TheOrganization = i.New<IfcOrganization>();
            });
            m.DefaultOwningApplication = i.New<IfcApplication>(a => a.ApplicationDeveloper = i.New<IfcOrganization>());
            m.OwnerHistory = i.New<IfcOwnerHistory>(h =>
            {
                h.OwningUser = m.DefaultOwningUser;
                h.OwningApplication = m.DefaultOwningApplication;
                h.ChangeAction = IfcChangeActionEnum.ADDED;
                h.CreationDate = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            });
            return m;
        }

        /// <summary>
        /// Reads an IFC2X3 STEP file; false when it cannot be read.
        /// </summary>
        public bool CreateFrom(string importFrom, string xbimDbName, Action<int, object> progDelegate, bool keepOpen, bool cacheEntities)
        {
            try
            {
                StepFile.Read(this, importFrom);
                DatabaseName = xbimDbName;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public XbimReadWriteTransaction BeginTransaction(string operationName) => new XbimReadWriteTransaction(Instances.Items);

        /// <summary>
        /// Counts, and logs, the mandatory attributes left unset (null or an empty list).
        /// </summary>
        public int Validate(IEnumerable<XbimInstance> entities, TextWriter log)
        {
            var errors = 0;
            foreach (var e in entities)
            {
                foreach (var a in IfcMetaData.Attributes(e.GetType()).Where(a => a[0] != '?'))
                {
                    var p = IfcMetaData.Property(e.GetType(), a);
                    var v = p?.GetValue(e);
                    if (p != null && (v == null || v is IList l && l.Count == 0))
                    {
                        log.WriteLine("#{0} {1}: {2} is not set", e.EntityLabel, e.GetType().Name, a);
                        errors++;
                    }
                }
            }
            return errors;
        }

        public void SaveAs(string outputFileName, XbimStorageType storageType) => StepFile.Write(this, outputFileName);

        public void Close() => Instances.Items.Clear();

        public void Dispose() => Close();
    }
}
