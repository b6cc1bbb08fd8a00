/*
 * Mutable struct that links a number to a contact id and a contact name.
 */
namespace ZALRELIN.Device
{
    public struct SmsContactName
  {
    public string Number;
    public int ContactId;
    public string ContactName;
  }

}
