/*
 * Defines the COM-visible contracts for producing 2D drawing sheets. A sheet definition owns a
 * collection of view definitions. Each view carries an IDwgQuery whose Execute call returns an
 * IDwgSet of model object ids. The sheet collection also exposes reusable view configurations and
 * the project database. Each interface has a fixed Guid, so COM clients bind to it by that
 * identity rather than by its name.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.Drawings2d
{
	[ComVisible(true)]
	[Guid("AA084713-7C66-43f4-A2A2-3FFD4CF6C21E")]
	public interface IDwgQuery
	{
		ModelFile[] ModelFiles { get; set; }

		/// <summary>
		/// The layer names are passed as two separate lists, one for frozen layers and one for
		/// layers that are off. The result comes back as an IDwgSet rather than as an array.
		/// </summary>
		IDwgSet Execute(StringCollection frozenLayers, StringCollection offLayers);

		void Erase();
	}


	[ComVisible(true)]
	[Guid("D007DA49-090C-4dc7-B589-AF58D06EFEA7")]
	public interface IDwgQueryByBox : IDwgQuery
	{
		/// <summary>
		/// The box is set by a coordinate system plus three lengths measured along its axes. The
		/// Geometry category is applied only to the setters.
		/// </summary>
		CoordinateSystem3d CoordinateSystem
		{
			get;
			[Category("Geometry")]
			set;
		}

		/// <summary>
		/// UnitType.Distance marks each length as a distance value, not a plain number.
		/// </summary>
		[UnitType(UnitType.Distance)]
		double XLength
		{
			get;
			[Category("Geometry")]
			set;
		}

		[UnitType(UnitType.Distance)]
		double YLength
		{
			get;
			[Category("Geometry")]
			set;
		}

		[UnitType(UnitType.Distance)]
		double ZLength
		{
			get;
			[Category("Geometry")]
			set;
		}

		/// <summary>
		/// The mask is a plain uint holding SelectionBits values combined with bitwise OR. For
		/// example, StrictlyInside | Overlapping gives 1 | 2 = 3.
		/// </summary>
		uint SelectionMask { get; set; }

		/// <summary>
		/// Each flag has its own bit, so any subset can be combined without clashing. NoSelection
		/// is the empty mask, 0.
		/// </summary>
		enum SelectionBits
		{
			NoSelection = 0,
			StrictlyInside = 1,
			Overlapping = 2,
			StrictlyOutside = 4,
		}
	}


	[Guid("1F342D77-8671-4310-BE22-D53F4547B4E0")]
	[ComVisible(true)]
	public interface IDwgSet
	{
		/// <summary>
		/// UnmanagedType.U1 marshals the bool as a single byte across the COM boundary. The same
		/// applies to every other bool result in this file.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool Add(ref MdObjectId mdObjectId);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Contains(ref MdObjectId mdObjectId);

		void Clear();

		uint Count { get; }

		/// <summary>
		/// The item is written back through the ref parameter, and the bool reports whether that
		/// succeeded. Count is a uint while the index is an int.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool GetItem(int nIdx, ref MdObjectId mdObjectId);
	}


	[Guid("FC752661-B001-4e79-9F5D-5CF077D412A6")]
	[ComVisible(true)]
	public interface IDwgSettings
	{
		void Erase();
	}


	[Guid("8D113414-B3A5-4847-A024-69B0EA777C09")]
	[ComVisible(true)]
	public interface IDwgSheetDef : System.IComparable
	{
		string DwgName { get; set; }
		string DwgPath { get; }
		string DwgGuid { get; }
		string DwgTemplateName { get; set; }
		IDwgSettings DwgSettings { get; set; }
		/// <summary>
		/// The view collection has only a getter, so views are changed through the collection
		/// itself, not by replacing it.
		/// </summary>
		IDwgViewDefs DwgViewDefs { get; }
		int DwgVersion { get; set; }

		void Erase();
		/// <summary>
		/// Takes one of the sheet's view definitions.
		/// </summary>
		void CacheDwgQueryRelatedIds(IDwgViewDef viewDef);
	}


	[ComVisible(true)]
	[Guid("FF1652E1-5282-445a-AF41-A47552146261")]
	public interface IDwgSheetDefs : System.Collections.Generic.IEnumerable<IDwgSheetDef>
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool Add(IDwgSheetDef dwgSheetDef);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Remove(IDwgSheetDef dwgSheetDef);

		void Clear();

		void Erase();

		IDwgSheetDef[] AsArray();

		/// <summary>
		/// Named view setups are reached through the sheet collection, not through individual
		/// sheets.
		/// </summary>
		IDwgViewConfigurations ViewConfigurations { get; }

		PnPDatabase ProjectDatabase { get; }

		void AcceptChanges();

		void RejectChanges();

		void ClearSaveSet();
	}


	[ComVisible(true)]
	[Guid("CFD681CE-B748-4cee-B3F2-2CFB5197047C")]
	public interface IDwgViewConfiguration : System.IComparable
	{
		string ViewConfigurationName { get; }
		string OrthoView { get; set; }
		Point3d LowerLeft { get; set; }
		double Length { get; set; }
		double Width { get; set; }
		double Height { get; set; }
		string Scale { get; set; }

		void Erase();
	}


	[ComVisible(true)]
	[Guid("E8BDC2EA-3B2C-44ca-A5D7-33349E59D6CC")]
	public interface IDwgViewConfigurations : System.Collections.Generic.IEnumerable<IDwgViewConfiguration>
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool Remove(string name);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Remove(IDwgViewConfiguration viewConf);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Contains(string name);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Contains(IDwgViewConfiguration viewConf);

		/// <summary>
		/// Configurations are looked up by name. Remove and Contains also accept either a name or
		/// an instance.
		/// </summary>
		IDwgViewConfiguration this[string name] { get; }

		IDwgViewConfiguration[] AsArray();
	}


	[ComVisible(true)]
	[Guid("E720E7D9-4785-42e5-AD62-80CD56FC2F97")]
	public interface IDwgViewDef : System.IComparable
	{
		/// <summary>
		/// The fields mirror the arguments of SetOrientation, SetClippingPlanes and SetLayout.
		/// </summary>
		struct ViewParams
		{
			public Point3d m_eyePoint;
			public Vector3d m_viewDirection;
			public Vector3d m_upVector;
			public double m_frontClip;
			public double m_backClip;
			public double m_width;
			public double m_height;
			public Point3d m_centerPoint;
		}

		IDwgQuery DwgQuery { get; set; }

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetOrientation(ref Autodesk.AutoCAD.Geometry.Point3d eyePoint, ref Autodesk.AutoCAD.Geometry.Vector3d viewDirection, ref Autodesk.AutoCAD.Geometry.Vector3d upVector);

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetClippingPlanes(double frontClip, double backClip);

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetLayout(double width, double height, ref Autodesk.AutoCAD.Geometry.Point3d centerPoint);

		string ViewName { get; set; }

		/// <summary>
		/// The view geometry is read-only here. It changes only through the three Set methods, each
		/// of which reports its outcome as a bool.
		/// </summary>
		Point3d EyePoint
		{
			[Category("Geometry")]
			get;
		}

		Vector3d ViewDirection
		{
			[Category("Geometry")]
			get;
		}

		Vector3d UpVector
		{
			[Category("Geometry")]
			get;
		}

		[UnitType(UnitType.Distance)]
		double FrontClip
		{
			[Category("Geometry")]
			get;
		}

		[UnitType(UnitType.Distance)]
		double BackClip
		{
			[Category("Geometry")]
			get;
		}

		[UnitType(UnitType.Distance)]
		double ViewWidth
		{
			[Category("Geometry")]
			get;
		}

		[UnitType(UnitType.Distance)]
		double ViewHeight
		{
			[Category("Geometry")]
			get;
		}

		Point3d CenterPoint
		{
			[Category("Geometry")]
			get;
		}

		Point3d OCCenterPoint { get; set; }

		double OCHeight { get; set; }
		double OCWidth { get; set; }
		double OCLength { get; set; }
		/// <summary>
		/// HlrTrans has only a getter, unlike the settable OC values above it.
		/// </summary>
		Matrix3d HlrTrans { get; }
		double ViewScale { get; set; }
		string ViewType { get; set; }
		string ViewCreationTime { get; set; }

		void Erase();
	}


	[ComVisible(true)]
	[Guid("E19EA627-55CD-4853-8BE9-6AD91CD464C6")]
	public interface IDwgViewDefs : System.Collections.Generic.IEnumerable<IDwgViewDef>
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool Add(IDwgViewDef viewDef);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Remove(IDwgViewDef viewDef);

		[return: MarshalAs(UnmanagedType.U1)]
		bool Contains(IDwgViewDef viewDef);

		IDwgViewDef[] AsArray();
	}
}
