/*
 * Report subject choices: both, product owner, data owner, or test.
 */
namespace Markers.Communication
{
    public enum ReportSubject
    {
        Both,

        ProductOwner,

        DataOwner,

        Test
    }
}
