/*
 * Collects static helpers that find the current plant project's parts and drawings, load plug-in
 * assemblies, and create the first concrete exported type that matches a requested base type. They
 * also store a model object id in extended data under a registered application name and read it
 * back. AddModelObjectLink writes that data and GetModelObjectId reads it, swapping the stored
 * drawing GUID for the current Piping drawing id through the data links manager. Xdata under an
 * application name needs that name in the registered-application table, and EnsureRegApp adds it.
 * ModelToPaperXForm builds a viewport's model-to-sheet matrix, ModelFile identifies a referenced
 * model by name, GUID and transform, and the solid helpers create, test and clip boxes and remove
 * a grip overrule.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using System.Security;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.PnPDatalinksSchema;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.Drawings2d
{
    /// <summary>
    /// Holds only static members, so no instance state exists; the two application names below are
    /// shared by every link read and write.
    /// </summary>
    public partial struct PnPDwg2dUtil
    {
        #region Util
        /// <summary>
        /// Routine used to get the project type (i.e Piping, ..)
        /// </summary>
        public static string GetProjectType(Project project)
        {
            string  prjtype = null;
            // Returns null when no project is given, otherwise the name that the owning plant
            // project uses for this part.
            if(null != project)
                prjtype = project.OwnerPlantProject.ProjectPartName(project);
            return prjtype;
        }


        /// <summary>
        /// Compares the folder name, ignoring case, with the last segment of each project part's
        /// drawing directory and returns the first match or null. For example, a part whose drawing
        /// directory ends in \Piping matches "piping". Null or empty input returns null without
        /// reading the current project.
        /// </summary>
        public static Project GetProjectPartFromFolderName(string folderName)
        {
            Project resProject = null;

            if(!(string.IsNullOrEmpty(folderName)))
            {
                PlantProject plantProject = PlantApplication.CurrentProject;
                folderName = folderName.ToLower();
                foreach(Project project in plantProject.ProjectParts)
                {
                    string dirname = Path.GetFileName(project.ProjectDwgDirectory);
                    if(0 == (folderName.CompareTo(dirname.ToLower())))
                    {
                        resProject = project;
                        break;
                    }
                }
            }
            return resProject;
        }


        /// <summary>
        /// Looks up a drawing of the Piping part. A non-empty GUID is resolved directly and the
        /// path is ignored; otherwise the drawings are scanned for one whose local resolved path
        /// equals the given path, ignoring case. Returns null when there is no Piping part or no
        /// match.
        /// </summary>
        public static PnPProjectDrawing GetProjectDrawing(string prjDwgRelPathName, string dwgGuid)
        {
            PnPProjectDrawing prjDwg = null;

            Project pipPrj = PlantApplication.ProjectPart("Piping");
            if(null != pipPrj)
            {
                if(!(string.IsNullOrEmpty(dwgGuid)))
                {
                    prjDwg = pipPrj.GetDwgFile(dwgGuid);
                }
                else
                {
                    foreach(PnPProjectDrawing curProjDwg in pipPrj.GetPnPDrawingFiles())
                    {
                        if(0 == string.Compare(prjDwgRelPathName,
                                               pipPrj.GetLocalResolvedFilePath((PnPProjectFile)curProjDwg), true))
                        {
                            prjDwg = curProjDwg;
                            break;
                        }
                    }
                }
            }
            return prjDwg;
        }


        /// <summary>
        /// Returns the eight corners: the min-Z face as indices 0 to 3, running counter-clockwise
        /// seen from +Z and starting at the min point, then the max-Z face in the same order as 4
        /// to 7. For min (0,0,0) and max (2,1,3), corner 2 is (2,1,0) and corner 6 is (2,1,3). The
        /// extents are only read.
        /// </summary>
        public static Point3d[] GetCorners(ref Extents3d extents)
        {
            Point3d[] corners = new Point3d[8];

            double[] min = extents.MinPoint.ToArray();
            double[] max = extents.MaxPoint.ToArray();
            Point3d corner = new Point3d(min[0],min[1],min[2]);
            corners[0] = corner;
            corner = new Point3d(max[0],min[1],min[2]);
            corners[1] = corner;
            corner = new Point3d(max[0],max[1],min[2]);
            corners[2] = corner;
            corner = new Point3d(min[0],max[1],min[2]);
            corners[3] = corner;
            corner = new Point3d(min[0],min[1],max[2]);
            corners[4] = corner;
            corner = new Point3d(max[0],min[1],max[2]);
            corners[5] = corner;
            corner = new Point3d(max[0],max[1],max[2]);
            corners[6] = corner;
            corner = new Point3d(min[0],max[1],max[2]);
            corners[7] = corner;

            return corners;
        }

        #endregion        

        #region Dynamic loading/Construction
        /// <summary>
        /// Application name under which model object links are written to and read from entity
        /// xdata.
        /// </summary>
        private static string s_OrthoApp            = "PnPOrthoApp";
        /// <summary>
        /// Second application name; in this code it is used only by OrthoCenterLineAppName.
        /// </summary>
        private static string s_OrthoCenterApp      = "PnPOrthoCenterLineApp";

        #region Dynamic loading
        /// <summary>
        /// Routine used to load a given Assembly 
        /// </summary>
        public static Assembly LoadAssembly(string fileName)
        {
            // An existing path is made absolute. Otherwise the host searches for the name as an
            // ARX application, and the result is passed through RegUtils.GetAcadVerticalPath and
            // replaced by that path only when a file exists there.
            if (!File.Exists(fileName))
            {
                HostApplicationServices appServices = HostApplicationServices.Current;
                try
                {
                    // An exception from the search is swallowed and leaves the original name in
                    // place.
                    fileName = appServices.FindFile(fileName, null, FindFileHint.ArxApplication);
                }
                catch (System.Exception )
                {}

                if (null != fileName)
                {
                    string fullPath = RegUtils.GetAcadVerticalPath(fileName);
                    if (File.Exists(fullPath))
                        fileName = fullPath;
                }
            }
            else
                fileName = Path.GetFullPath(fileName);
        
            Assembly LoadedAssembly = null;
            try
            {                   
                // Any load failure is swallowed, so callers see only a null assembly.
                LoadedAssembly = Assembly.LoadFrom(fileName);
            }
            catch (System.Exception )
            {}
        
            return(LoadedAssembly);
        }

        /// <summary>
        /// Routine used to create dynamically an Object of a given type in a dynamically loaded Assembly
        /// </summary>
        public static object LoadObject(string fileName, Type objectType)
        {
            // Loads the assembly and creates the first exported non-abstract type assignable to
            // objectType, in the order GetExportedTypes returns them, through its public
            // parameterless constructor. Interfaces are abstract, so they are skipped. Returns
            // null when the load fails or nothing matches; exceptions from the constructor are not
            // caught here.
            object loadedObject = null;
            Assembly loadedAssembly = LoadAssembly(fileName);

            if(null != loadedAssembly)
            {
                Type objectTypeToSearch = null;
                loadedObject = null;

                Type[] types = loadedAssembly.GetExportedTypes();
                for (int i=0; i<types.Length; i++)
                {
                    Type type = types[i];
                    if (!type.IsAbstract && ((objectType.IsAssignableFrom(type)) == true))
                    {
                        objectTypeToSearch = type;
                        break;
                    }
                }
                if(null != objectTypeToSearch)
                    loadedObject = Activator.CreateInstance(objectTypeToSearch);
            }
            return loadedObject;
        }
        #endregion
        #region Hidden definition of IMdObjectId
        /// <summary>
        /// Reads the link written by AddModelObjectLink. It returns a default MdObjectId when the
        /// object is null or has no xdata for the link application.
        /// </summary>
        public static MdObjectId GetModelObjectId (DBObject dwgRep)
        {
            MdObjectId  mdId = new MdObjectId();
            if(null == dwgRep)
                return(mdId);

            ResultBuffer resBuffer = dwgRep.GetXDataForApplication(s_OrthoApp);
            //model object id is store at am application level
            if (null != resBuffer)
            {
                // The first typed value is the application name heading the xdata, so it is
                // dropped before the rest goes to FromExtendedTypedValues, matching the layout
                // AddModelObjectLink writes.
                TypedValue[] extDataArray = resBuffer.AsArray ();
                int extDataCount = extDataArray.Length;
                TypedValue[] extTypedVals = new TypedValue [extDataCount - 1];
                for (int idx = 1; idx < extDataArray.Length; idx++)
                {
                    extTypedVals[idx - 1] = extDataArray[idx];
                }

                mdId.FromExtendedTypedValues(extTypedVals);
                // When a drawing GUID was stored, the handle and sub-index are kept but the
                // drawing id becomes the one the current project's data links give that GUID. A
                // lookup result of zero or less keeps the stored id.
                if(null != mdId.DwgGUID)
                {
                    int dwgId  = PipingDwgId(mdId);
                    if(dwgId > 0)
                    {
                        PpObjectId  ppObjId = new PpObjectId(dwgId, 
                                                             mdId.PrjObjectId.dbHandle,
                                                             mdId.PrjObjectId.SubIndex);
                        
                        mdId = new MdObjectId(ppObjId,
                                              mdId.PrjPartType,
                                              mdId.Xform,
                                              mdId.DwgGUID);
                    }
                }
                // Only a buffer that was returned reaches this dispose; a null buffer skips the
                // whole block.
                resBuffer.Dispose();
            }
            return(mdId);
        }

        /// <summary>
        /// Maps the link's drawing GUID to a drawing id through the Piping part's data links
        /// manager. Returns -1 when the current project, the Piping part, the manager or the GUID
        /// is null, or when the lookup throws a DLException.
        /// </summary>
        public static int PipingDwgId (MdObjectId mdId)
        {
            DataLinksManager pDLMgr;
            Project prj;
            PlantProject plantProj;
            int    DLId = -1;
            
            try
            {
                plantProj = PlantApplication.CurrentProject;
                if(null == plantProj)
                    return -1;

                prj = plantProj.ProjectParts["Piping"];
                if(null == prj)
                    return -1;

                pDLMgr = prj.DataLinksManager;
                if(null == pDLMgr)
                    return -1;

                if(null != (mdId.DwgGUID))
                {
                    DLId = pDLMgr.GetDrawingId(mdId.DwgGUID);                    
                }
            }
            catch(DLException)
            {}
            return (DLId);
        }

        /// <summary>
        /// Writes this application's xdata as the application name first, then the values from
        /// ToExtendedTypedValues, which is the layout GetModelObjectId expects. The object must be
        /// open for write, and the name must already be registered in its database through
        /// EnsureRegApp.
        /// </summary>
        public static void AddModelObjectLink (DBObject dwgRep, MdObjectId mdObjectId)
        {
            TypedValue  [] resBfArray;

            resBfArray = mdObjectId.ToExtendedTypedValues();
            
            TypedValue  [] resBfArray1 = new TypedValue[1];
            resBfArray1[0] = new TypedValue((int) DxfCode.ExtendedDataRegAppName, s_OrthoApp);

            ResultBuffer resBf = new ResultBuffer (resBfArray1);
            for (int i = 0; i < resBfArray.Length; i++)
            {
                TypedValue  value = resBfArray[i];
                resBf.Add(value);
            }
            dwgRep.XData = resBf;
            resBf.Dispose();
        }

        public static string OrthoAppName()
        {
            return(s_OrthoApp);
        }

        /// <summary>
        /// Inside an open-close transaction, adds a RegAppTableRecord for appName only when the
        /// table lacks one, upgrading the table to write only in that case. Any exception is
        /// swallowed, and the transaction is committed and disposed in the finally block whenever
        /// it was started.
        /// </summary>
        public static void EnsureRegApp (Database db, string appName)
        {
            OpenCloseTransaction oTr = null;
            try
            {
                oTr = db.TransactionManager.StartOpenCloseTransaction();
                // Open the Registered Applications table for read
                RegAppTable appTbl = (RegAppTable)oTr.GetObject(db.RegAppTableId,
                                                                OpenMode.ForRead);

                if (!appTbl.Has(appName))
                {
                    // Check to see if it exists, upgrade to write, and add new RegAppTableRecord
                    appTbl.UpgradeOpen();
                    RegAppTableRecord app = new RegAppTableRecord();
                    app.Name = appName;
                    appTbl.Add(app);
                    // Adding the new record to the transaction means the commit closes it along
                    // with the table.
                    oTr.AddNewlyCreatedDBObject(app, true);
                }
            }
            catch (System.Exception )
            {}
            finally
            {
                if(null != (oTr))
                {
                    oTr.Commit();
                    oTr.Dispose();
                }
            }
        }

        /// <summary>
        /// Finds the data-links row id for the linked object. The stored id is used unless the
        /// drawing GUID resolves to a positive drawing id; that id then replaces the stored drawing
        /// id, and the handle and sub-index are kept. Returns -1 for a missing project, Piping part
        /// or manager, or a DLException; other exceptions propagate.
        /// </summary>
        public static int PipingRowId (MdObjectId mdId)
        {
            DataLinksManager    pDLMgr;
            int                    dwgId, retId;

            try
            {
                PlantProject plantProj = PlantApplication.CurrentProject;
                if(null == plantProj)
                    return -1;

                Project prj = plantProj.ProjectParts["Piping"];
                if(null == prj)
                    return -1;

                pDLMgr = prj.DataLinksManager;
                if(null == pDLMgr)
                    return -1;

                PpObjectId ppObjId = mdId.PrjObjectId;

                if(null != (mdId.DwgGUID))
                {
                    dwgId = pDLMgr.GetDrawingId(mdId.DwgGUID);
                    if(dwgId > 0)
                    {
                        ppObjId = new PpObjectId(dwgId, mdId.PrjObjectId.dbHandle, mdId.PrjObjectId.SubIndex);
                    }
                }
                retId = pDLMgr.FindAcPpRowId(ppObjId);
                return (retId);
            }
            catch(DLException)
            {}
            return (-1);
        }

        /// <summary>
        /// Builds the transform that maps display coordinates to model coordinates and the one that
        /// maps paper coordinates to display coordinates, then inverts and chains them so the
        /// result takes model points onto the sheet.
        /// </summary>
        public static Matrix3d ModelToPaperXForm(Viewport vp)
        {
            Matrix3d    ModelToPaperTM  = new Matrix3d();
            Vector3d    zAxis,  nXAxis, nYAxis;
            double        Len;


            Vector3d    vDir = vp.ViewDirection;
            Point2d        pVPcenter = vp.ViewCenter;
            Point3d        target = vp.ViewTarget, origin;
            double        twist = -vp.TwistAngle;
            Point3d     vpcenter = vp.CenterPoint;
            double        vrtHeight = vp.ViewHeight;
            double        vpHeight = vp.Height;
            double        vpWidth = vp.Width;
            // Model units per paper unit: a view height of 100 shown in a viewport 10 high gives
            // 10.
            double        scale = vrtHeight / vpHeight;
            double        FocalLenght = vp.LensLength;


            Point3d        dcCenter = new Point3d(pVPcenter.X, pVPcenter.Y, 0);
            zAxis = new Vector3d(0, 0, 0);
            nXAxis = new Vector3d(0, 0, 0);
            nYAxis = new Vector3d(0, 0, 0);

            // nYAxis is the unit view direction, which points from the target toward the viewer;
            // it becomes the display Z axis.
            Len = vDir.Length;
            nYAxis = vDir;
            nYAxis = nYAxis / Len;

            // For any view direction not along world Z, crossing world Z with it gives a
            // horizontal screen X axis, and the view direction crossed with that gives screen Y.
            // For direction (1,0,0), screen X is world +Y and screen Y is world +Z. A top or
            // bottom view gives a zero vector and takes the fixed axes below.
            zAxis = Vector3d.ZAxis.CrossProduct(vDir);
            if(!(zAxis.IsZeroLength()))
            {
                Len = zAxis.Length;
                zAxis = zAxis / Len;
                nXAxis = nYAxis.CrossProduct(zAxis);
            } else {
                // A bottom view negates both the X axis and the view axis, which keeps the frame
                // right-handed with screen Y still along world Y.
                if (nYAxis.Z < 0)
                {
                    zAxis = -Vector3d.XAxis;
                    nXAxis = Vector3d.YAxis;
                    nYAxis = -Vector3d.ZAxis;
                }
                else
                {
                    zAxis = Vector3d.XAxis;
                    nXAxis = Vector3d.YAxis;
                    nYAxis = Vector3d.ZAxis;
                }
            }

            Matrix3d    trans1, trans2, scale1;

            trans1 = new Matrix3d();
            trans2 = new Matrix3d();

            // trans1 takes a paper point to its offset from the viewport centre in model units:
            // with centre (50,40) and scale 10, paper (60,40) becomes (100,0,0).
            trans1 = Matrix3d.Displacement(Point3d.Origin - vpcenter);
            scale1 = Matrix3d.Scaling(scale, vpcenter);
            trans1 = trans1 * scale1;
            origin = Point3d.Origin;
            // Together, trans2, trans3, the target displacement and the twist rotation map display
            // coordinates to world coordinates. They shift by the view centre, turn the display
            // axes onto the frame built above, move to the target, and rotate by the negated twist
            // angle about the view direction through the target.
            trans2 = Matrix3d.Displacement(dcCenter - origin);
            Matrix3d    trans3, trans4, trans5, trans6, trans7;

            trans3 = new Matrix3d();
            trans3 = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis,
                      Vector3d.YAxis, Vector3d.ZAxis, Point3d.Origin,
                      zAxis,nXAxis,nYAxis);
            trans2 = trans3 * trans2;
            trans4 = new Matrix3d();
            origin = Point3d.Origin;

            trans4 = Matrix3d.Displacement(target - origin) * trans2;
            trans5 = new Matrix3d();
            trans5 = trans4;
            trans6 = new Matrix3d();
            trans6 = Matrix3d.Rotation(twist, nYAxis, target);
            trans7 = trans6 * trans5;
            // Applying trans7's inverse first takes a model point to display coordinates, and
            // trans1's inverse then takes those onto the sheet around the viewport centre.
            ModelToPaperTM = trans1.Inverse() * trans7.Inverse();

            return ModelToPaperTM;
        }

        public static string OrthoCenterLineAppName()
        {
            return(s_OrthoCenterApp);
        }

        public static double ViewportPadding()
        {
            return(0.0);
        }
        #endregion Hidden definition of IMdObjectId
        #endregion Dynamic loading/Construction
    }

    #region Extracted from PnP_OrthoUtil
    /// <summary>
    /// Identifies a model file that a drawing references by its name, an optional GUID and its
    /// placement transform; equality comes from CompareTo.
    /// </summary>
    public class ModelFile : IComparable<ModelFile>
    {
        private Matrix3d    m_xform;
        private string          m_modelfilename;
        private string          m_modelGuid;
        private bool          m_dwgReferenced;

        /// <summary>
        /// Copy constructor; Matrix3d is a struct, so the transform is copied by value, while the
        /// immutable strings are shared.
        /// </summary>
        public ModelFile (ModelFile rhs)
        {
            m_xform            =     rhs.m_xform;
            m_modelfilename    =     rhs.m_modelfilename;
            m_dwgReferenced    =   rhs.m_dwgReferenced;
            m_modelGuid        =     rhs.m_modelGuid;
        }

        public ModelFile(string modelfilename, Matrix3d xform, bool dwgReferenceFlag, string dwgGuid)
        {
            m_xform            =    xform;
            m_modelfilename    =    modelfilename;
            m_dwgReferenced    =    dwgReferenceFlag;
            m_modelGuid        =    dwgGuid;
        }


        /// <summary>
        /// Constructors without a GUID leave it empty, which turns off the GUID match in CompareTo;
        /// a missing transform defaults to identity and a missing reference flag to false.
        /// </summary>
        public ModelFile(string modelfilename, Matrix3d xform, bool dwgReferenceFlag)
        {
            m_xform            =    xform;
            m_modelfilename    =    modelfilename;
            m_dwgReferenced    =    dwgReferenceFlag;
            m_modelGuid        =    string.Empty;
        }
        
        public ModelFile(string modelfilename, Matrix3d xform)
        {
            m_xform            =    xform;
            m_modelfilename    =    (modelfilename);
            m_modelGuid        =    (string.Empty);
            m_dwgReferenced    =    false;
        }
        
        public ModelFile(string modelfilename)
        {
            m_xform            =     Matrix3d.Identity;
            m_modelfilename    =   (modelfilename);
            m_modelGuid        =   string.Empty; ;
            m_dwgReferenced    =   false;
        }
        
        public ModelFile()
        {
            m_xform         =    Matrix3d.Identity;
            m_modelfilename =   string.Empty ;
            m_modelGuid     =   string.Empty;
            m_dwgReferenced = false;
        }

        #region Overload operators
        /// <summary>
        /// Overwrites all four fields of this instance from other and returns this, so every holder
        /// of this reference sees the new values.
        /// </summary>
        public ModelFile op_Assign(ModelFile other)
        {
            m_modelfilename        =    other.m_modelfilename;
            m_xform                =    other.m_xform;
            m_dwgReferenced        =    other.m_dwgReferenced;
            m_modelGuid            =   other.m_modelGuid;

            return this;
        }
        #endregion Overload operators

        #region Properties
        public Matrix3d Xform
        {
            get {return m_xform;}
            set {m_xform = value;}
        }

        public string ModelFileName 
        {
            get { return m_modelfilename; }
            set { m_modelfilename = value; }
        }

        public virtual bool IsReferencedDwg
        {
            get {return m_dwgReferenced;}
            set {m_dwgReferenced = value;}
        }

        public string ModelFileGuid
        {
            get {return m_modelGuid;}
            set {m_modelGuid = value;}
        }
        #endregion Properties

        #region Overrided Methods
        /// <summary>
        /// True only when other's runtime type is exactly ModelFile, so a subclass instance is
        /// never equal, and CompareTo returns zero.
        /// </summary>
        public override bool Equals(object? other)
        {
            bool    bIsEqual = false;

            if (null != other)
            {
                if (typeof(ModelFile) == other.GetType())
                {
                    if (0 == (CompareTo(other as ModelFile)))
                        bIsEqual = true;
                }
            }
            return bIsEqual;
        }

        /// <summary>
        /// Returns 0 when the transforms are equal and either the names match ignoring case or this
        /// instance's non-empty GUID matches ignoring case. Returns -1 when other is null or only
        /// the names match, and 1 otherwise. For example, the same name with a different transform
        /// gives -1, and different names with the same transform and no GUID give 1.
        /// </summary>
        public virtual int CompareTo(ModelFile? other)
        {
            if(null == other)
                return -1;
            if((m_xform.Equals(other.m_xform)) && (0 == string.Compare(other.m_modelfilename,m_modelfilename, true)))
            {
                // KeepAlive only keeps this instance reachable up to this point and has no effect
                // on the result.
                GC.KeepAlive(this);
                return 0;
            }
            if((m_xform.Equals(other.m_xform)) && !(string.IsNullOrEmpty(m_modelGuid)) &&
               (0 == string.Compare(other.m_modelGuid,m_modelGuid, true)))
            {
                GC.KeepAlive(this);
                return 0;
            }
            if(0 == (string.Compare(other.m_modelfilename,m_modelfilename, true)))
            {
                GC.KeepAlive(this);
                return -1;
            }

            return 1;
        }
        #endregion Overrided Methods
    }
    #endregion Extracted from PnP_OrthoUtil

    #region Extracted from PnP_Orthoutil Solid3DUtil

    public partial class PnPDwg2dSolidUtil
    {
        #region Query
        /// <summary>
        /// Routine to find if a Solid is a box and has got its Z axis parallel to the World Z Axis.
        /// </summary>
        public static bool IsOrthoBox(Solid3d solid)
        {
            // Needs IsBox and a true result from GetTransformation. Each axis of that
            // transformation must then be parallel to the matching world axis in either direction,
            // so a box rotated 180 degrees about Z passes but one turned 90 degrees fails.
            if(!(IsBox(solid)))
                return false;
    
            Matrix3d trans = new Matrix3d();
            if(!(GetTransformation(solid, ref trans)))
                return false;
    
            CoordinateSystem3d cs = trans.CoordinateSystem3d;
            if(true == cs.Xaxis.IsParallelTo(Vector3d.XAxis))
            {
                if(true == cs.Yaxis.IsParallelTo(Vector3d.YAxis))
                {
                    if(true == cs.Zaxis.IsParallelTo(Vector3d.ZAxis))
                        return true;
                }
            }
            return false;
        }
        #endregion Query
        #region Constructor
        /// <summary>
        /// Modifier to create a Box and apply the transformation tp the created Solid box.
        /// </summary>
        public static Solid3d CreateBox(double length, double width, double height, Matrix3d transform, bool bWithHistory)
        {
            // CreateBox centres a box of the given size on the origin, and the transform then
            // places it.
            Solid3d     newSolid = new Solid3d();
            newSolid.CreateBox(length, width, height);
            newSolid.TransformBy(transform);
            // Only with history are history recording turned on and SetTransformation called with
            // the same matrix that placed the box.
            if(bWithHistory)
            {
                newSolid.RecordHistory = true;
                SetTransformation(newSolid, transform);
            }
            return (newSolid);
        }
        #endregion Constructor
        
        /// <summary>
        /// Clips and converts the curve to visible and non visible curves.
        /// </summary>
        public static List<Entity>? ClipConvertCurve(Solid3d solid, Curve curve, ref bool bSupported)
        {
            // Lines and arcs go to their clip helpers and leave bSupported true; any other curve,
            // such as a Circle, which is not an Arc, sets it false and returns null, so callers
            // can tell an unsupported curve from a helper's result.
            bSupported = true;
            if(curve is Line)
            {
                return(ClipConvertLine(solid, curve as Line));
            } else if(curve is Arc) {
                return(ClipConvertArc(solid, curve as Arc));
            }
            bSupported = false;
            return null;
        }
    }
    #endregion Extracted from PnP_Orthoutil Solid3DUtil

    #region Extracted from PnP_OrthoUtil
    /// <summary>
    /// Grip overrule for Solid3d whose m_bChanged flag starts false and is reset whenever
    /// StopOverrule runs.
    /// </summary>
    public class PnPDwg2dSoliGripOverrule : GripOverrule
    {
        public delegate void GripsDoneEventHandler(Object sender, bool bChanged);

        public event GripsDoneEventHandler OnGripsDone;

        protected bool      m_bChanged;
        protected double    m_ViewUnitSize; 
        protected int       m_GripSize; 
        protected Vector3d  m_ViewDir;

        public PnPDwg2dSoliGripOverrule():base()
        {
            m_bChanged = false;
        }

        /// <summary>
        /// Drops the filter and removes this instance from the overrules registered for Solid3d,
        /// then resets the change flag to false.
        /// </summary>
        public void StopOverrule()
        {
            SetNoFilter();
            Overrule.RemoveOverrule(RXObject.GetClass(typeof(Solid3d)),this);

            m_bChanged = false;
        }
    }
    #endregion Extracted from PnP_OrthoUtil
}
