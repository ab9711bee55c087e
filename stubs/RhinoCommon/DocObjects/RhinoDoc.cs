// Stand-in for RhinoCommon (Rhino's SDK, not served here): the host document and its object table.
using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        public RhinoDoc()
        {
        }

        /// <summary>
        /// The document the host has open; set by whoever plays the host.
        /// </summary>
        public static RhinoDoc ActiveDoc { get; set; }

        public ObjectTable Objects { get; } = new ObjectTable();
    }
}

namespace Rhino.DocObjects
{
    public class RhinoObject
    {
        internal RhinoObject(Guid id, GeometryBase geometry)
        {
            Id = id;
            Geometry = geometry;
        }

        internal Guid Id { get; }

        public GeometryBase Geometry { get; }
    }

    /// <summary>
    /// A document object whose geometry is an annotation (text, leader, dimension).
    /// </summary>
    public class AnnotationObjectBase : RhinoObject
    {
        internal AnnotationObjectBase(Guid id, AnnotationBase geometry) : base(id, geometry)
        {
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable
    {
        private readonly Dictionary<Guid, RhinoObject> objects = new Dictionary<Guid, RhinoObject>();

        /// <summary>
        /// Adds geometry to the document as a new object and returns its id.
        /// </summary>
        public Guid Add(GeometryBase geometry)
        {
            var id = Guid.NewGuid();
            objects[id] = geometry is AnnotationBase annotation ? new AnnotationObjectBase(id, annotation) : new RhinoObject(id, geometry);
            return id;
        }

        /// <summary>
        /// The object with that id, or null when the document has none.
        /// </summary>
        public RhinoObject FindId(Guid id)
        {
            return objects.TryGetValue(id, out var obj) ? obj : null;
        }
    }
}
