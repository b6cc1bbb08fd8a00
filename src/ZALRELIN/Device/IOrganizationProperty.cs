/*
 * A named property that holds organization details, all editable: company, department, job, title,
 * symbol, company pronunciation and office location. Cloning comes from ICloneable through
 * INamedProperty.
 */
namespace ZALRELIN.Device
{
  public interface IOrganizationProperty : INamedProperty, System.ICloneable, IIntIdKeyDataItem, IDataItem
  {
    string Company { get; set; }

    string Department { get; set; }

    string Job { get; set; }

    string Title { get; set; }

    string Symbol { get; set; }

    string CompanyPronunciation { get; set; }

    string OfficeLocation { get; set; }
  }
}
