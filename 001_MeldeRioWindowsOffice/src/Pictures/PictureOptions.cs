/*
 * Picture output choices: image format, margin, orientation and page size.
 */
namespace MeldeRio.Windows.Office.Pictures;

public enum PictureFormat { Png, Jpg }

public enum PictureMargin { None, Small, Large }

public enum PictureOrientation { Portrait, Landscape, Auto }

public enum PicturePageSize { A4, Letter, FitPicture }
