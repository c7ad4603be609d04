/*
 * Describes one localization choice: its name, culture and flag image.
 */
using System.Drawing;

namespace Genesis.Localization
{
    public interface ILocalizationInfo
    {
        string Name { get; set; }
        string Culture { get; set; }
        Image Flag { get; set; }
    }
}
