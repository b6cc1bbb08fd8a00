/*
 * Declares a contact property label with its Id, Name, LabelName, label type and kind.
 */
namespace ZALRELIN.Device
{
    public interface IContactPropertyLabel 
    {
        int Id { get; }
        string Name { get; }

        string LabelName { get; }

        PropertyLabelType LabelType { get; }

        PropertyLabelKind Kind { get; }
    }
}
