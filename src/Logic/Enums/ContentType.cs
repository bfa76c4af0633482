/*
 * Numbers the two content kinds, with Html as 1 and Text as 2.
 */
namespace WeltaVan.Logic.Enums
{
	public enum ContentType
	{
		Html = 1,
		Text = 2,
	}
}
