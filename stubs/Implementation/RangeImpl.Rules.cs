// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    public partial class RangeImpl
    {
        /// <summary>Gets the conditional format rules that cover exactly this range's areas; AddCondition adds one over all of them.</summary>
        public IConditionalFormats ConditionalFormats { get => Sheet.RuleGroup(Areas); }

        /// <summary>Gets the data validation rule of this range's areas; its setters write the sheet's rule for them.</summary>
        public IDataValidation DataValidation { get => new DataValidationImpl(this); }
    }
}
