/*
 * Immutable pair of single-precision width and height values.
 */
namespace MeldeRio.Windows.Office.Pdf;
public readonly record struct SizeF(float Width, float Height);
