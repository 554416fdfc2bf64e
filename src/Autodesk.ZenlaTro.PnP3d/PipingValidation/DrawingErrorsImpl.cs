/*
 * Defines the piping drawing validation rules and the error types they report. PipingDrawingRule
 * stores each rule's enabled state against its Guid in the piping part of the current project. The
 * disconnected, property mismatch and placeholder rules each pair with an error class. Each rule
 * and error exposes a fixed ConstGuid string. Each error's Details builds a single entry from
 * resource strings.
 */
using System;
using System.Collections.Generic;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.PnIDDwgValidation;

namespace Autodesk.ZenlaTro.PipingValidation
{

    /// <summary>
    /// Derived rules differ only in the Guid passed to the base, which is also the key for their
    /// enabled setting.
    /// </summary>
    abstract class PipingDrawingRule : DrawingRule, Autodesk.ZenlaTro.Validation.IAcPpDrawingValidationRule
    {
        public PipingDrawingRule(string desc, string guid, string name) : base(desc, guid, name)
        {
        }

        /// <summary>
        /// Reads the setting through the piping part lookup keyed by this rule's Guid, so each
        /// rule's switch is kept separately.
        /// </summary>
        public override bool GetEnabledFromCurrentProject()
        {
            return base.GetEnabledFromPipingPart(this.Guid);
        }

        public override void SetEnabledToCurrentProject(bool value)
        {
            base.SetEnabledToPipingPart(this.Guid, value);
        }

        /// <summary>
        /// Reads the first eight bytes at the native id as a 64-bit value and wraps it as a managed
        /// ObjectId pointer.
        /// </summary>
        protected static unsafe AcDb.ObjectId AcDbObjectIdToObjectId(AcDbObjectId* objId)
        {
            IntPtr ptr = new IntPtr(*(long*)objId);
            return new AcDb.ObjectId(ptr);
        }
    }

    partial class DisconnectedRule : PipingDrawingRule
    {
        /// <summary>
        /// The new modifier hides the base static method, so this value is returned only when the
        /// call is made through DisconnectedRule; static methods are not chosen by runtime type.
        /// </summary>
        public static new string ConstGuid() { return "Piping.DisconnectedRule.Guid"; }
    }

    
    /// <summary>
    /// DisconnectedError class represents the validation result for the DisconnectedRule.
    /// </summary>
    
    class DisconnectedError : DrawingError
    {
        public static new string ConstGuid() { return "Piping.DisconnectedError.Guid"; }

        /// <summary>
        /// Every read builds a new one-item list; the field text uses resource 152, the same one
        /// the other two error types use, while the value and helper strings are specific to this
        /// error.
        /// </summary>
        public override LinkedList<ValidationDetail> Details
        {
            get 
            {
                LinkedList<ValidationDetail> pd = new LinkedList<ValidationDetail>();
                ValidationDetail d = new ValidationDetail();
                d.Field = ResourceStringService.LoadString(152);
                d.Value = ResourceStringService.LoadString(153);
                d.HelperString = ResourceStringService.LoadString(154);
                pd.AddLast(d);
                return pd;
            } 
        }
    }

    partial class PropertyMismatchRule : PipingDrawingRule
    {
        public static new string ConstGuid() { return "Piping.PropertyMismatchRule.Guid"; }
    }

    
    /// <summary>
    /// PropertyMismatchError class represents the validation result for the PropertyMismatchRule.
    /// </summary>
    
    class PropertyMismatchError : DrawingError
    {
        public static new string ConstGuid() { return "Piping.PropertyMismatchError.Guid"; }

        /// <summary>
        /// Built the same way as the disconnected error's details, with only the value and helper
        /// resources differing.
        /// </summary>
        public override LinkedList<ValidationDetail> Details
        {
            get
            {
                LinkedList<ValidationDetail> pd = new LinkedList<ValidationDetail>();
                ValidationDetail d = new ValidationDetail();
                d.Field = ResourceStringService.LoadString(152);
                d.Value = ResourceStringService.LoadString(160);
                d.HelperString = ResourceStringService.LoadString(161);
                pd.AddLast(d);
                return pd;
            }
        }
    }

    partial class PlaceholderRule : PipingDrawingRule
    {
        public static new string ConstGuid() { return "Piping.PlaceholderRule.Guid"; }
    }

    
    /// <summary>
    /// PlaceholderError class represents the validation result for the PlaceholderRule.
    /// </summary>
    
    class PlaceholderError : DrawingError
    {
        public static new string ConstGuid() { return "Piping.PlaceholderError.Guid"; }

        /// <summary>
        /// Same one-item layout again, sharing the field resource with the other errors and using
        /// its own value and helper resources.
        /// </summary>
        public override LinkedList<ValidationDetail> Details
        {
            get
            {
                LinkedList<ValidationDetail> pd = new LinkedList<ValidationDetail>();
                ValidationDetail d = new ValidationDetail();
                d.Field = ResourceStringService.LoadString(152);
                d.Value = ResourceStringService.LoadString(167);
                d.HelperString = ResourceStringService.LoadString(168);
                pd.AddLast(d);
                return pd;
            }
        }
    }
}
