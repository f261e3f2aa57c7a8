/*
 * Gives typed access to the ribbon, either add-in wide or scoped to one Outlook inspector or
 * explorer window, delegating each lookup to the ribbon collection base class.
 */
namespace RalneLia
{
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Ribbon;
    
    
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
    internal sealed class ThisRibbonCollection : RibbonCollectionBase {
        
        internal RalneLiaRibbon Ribbon {
            get {
                // Resolved by type on every access; nothing is cached here.
                return this.GetRibbon<RalneLiaRibbon>();
            }
        }
        
        internal ThisRibbonCollection(RibbonFactory factory) : 
                base(factory) {
        }
        
        /// <summary>
        /// The returned collection is bound to this inspector, so its Ribbon property gives that
        /// window's ribbon.
        /// </summary>
        internal ThisRibbonCollection this[Inspector inspector] {
            get {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }
        
        /// <summary>
        /// Same lookup, for an explorer window.
        /// </summary>
        internal ThisRibbonCollection this[Explorer explorer] {
            get {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }
}
