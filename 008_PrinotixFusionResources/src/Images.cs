/*
 * Loads bitmap resources into one lookup table per DPI class, keyed by the name with its size
 * marker removed, and serves them through GetImage. CurrentImageList works out the DPI class,
 * which is forced to Small inside the designer. It then builds one ImageListStruct per class on
 * first use, and that struct fills itself lazily from the resource set through FillImageList,
 * adding rotated copies for a few paired names. The static dark flag is pushed into a list each
 * time the list is fetched, and a change inverts that list's bitmaps in place. Dispose frees the
 * bitmaps and clears the cached DPI, so the next lookup reloads them and detects the DPI again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Fusion.Resources.Properties;

// ReSharper disable StringLiteralTypo

// ReSharper disable CommentTypo

namespace Prinotix.Fusion.Resources;

public static partial class Images
{
    /// <summary>
    /// Unknown marks a DPI that is not yet resolved; the Small, Medium and Large values are used by
    /// GetDpiScaleFactor as numerators over 96.
    /// </summary>
    public enum Dpi
    {
        [Description("20")]
        Unknown = 0,
        [Description("20")]
        Small = 96,
        [Description("24")]
        Medium = 120,
        [Description("30")]
        Large = 140
    }
    private static readonly object _lockObject = new();
    private static Dictionary<Dpi, ImageListStruct> _imageList;

    /// <summary>
    /// Holds the bitmaps for one DPI class together with whether they are currently inverted for
    /// dark mode.
    /// </summary>
    private class ImageListStruct
    {
        private bool _useDark;

        // ReSharper disable once CollectionNeverUpdated.Local
        private Dictionary<string, Bitmap> _images;
        /// <summary>
        /// Images under these keys are never inverted when dark mode is switched.
        /// </summary>
        private readonly List<string> _excludeInvert;

        /// <summary>
        /// Size marker a resource name must contain to belong to this list; "_xx_" does not contain
        /// "_x_" and "_xxx_" does not contain "_xx_", so each resource key matches at most one
        /// list.
        /// </summary>
        private readonly string namePattern;

        public ImageListStruct(Dpi dpi)
        {
            Dpi = dpi;
            _excludeInvert = new List<string>
            {
                "directory_subdirs",
                "open_ies_window",
                "check_mark_hightlight",
                "folder_open_highlight",
                "folder_closed_highlight"
            };
            switch (dpi)
            {
                case Dpi.Small:
                    namePattern = "_x_";
                    break;
                case Dpi.Medium:
                    namePattern = "_xx_";
                    break;
                case Dpi.Large:
                    namePattern = "_xxx_";
                    break;
                default:
                    // Unknown throws here, so callers must resolve the DPI before constructing a
                    // list.
                    throw new ArgumentOutOfRangeException(nameof(dpi), dpi, null);
            }
        }

        public Dpi Dpi { get; private set; }

        public Dictionary<string, Bitmap> ImageList
        {
            get
            {
                // Loaded on first read and kept until Dispose sets it back to null.
                if (_images != null)
                    return _images;
                _images = new Dictionary<string, Bitmap>();
                FillImageList(ref _images, namePattern);

                return _images;
            }
        }

        public bool UseDark
        {
            get => _useDark;
            set
            {
                // Inversion is applied in place, so the early return for an unchanged value keeps
                // the images from being flipped a second time.
                if (_useDark == value)
                    return;
                _useDark = value;
                // Reading the property forces the lazy load before the lock is taken, so the loop
                // below runs over a filled dictionary.
                var _ = ImageList;
                lock (_lockObject)
                {
                    foreach (var item in ImageList)
                        if (!_excludeInvert.Contains(item.Key))
                            Prinotix.Sweep.Drawing.ImageUtils.Invert(item.Value);
                }
            }
        }

        public void Dispose()
        {
            if (_images == null)
                return;
            // This frees both the bitmaps taken from the resource set and the rotated clones made
            // in FillImageList.
            foreach (var bitmap in _images.Values)
                bitmap?.Dispose();
            _images.Clear();
            _images = null;
            // The bitmaps reload as stored, not inverted.
            _useDark = false;
        }
    }

    private static bool _useDarkIcons;

    /// <summary>
    /// Stays Unknown until it is first resolved, and Dispose sets it back to Unknown.
    /// </summary>
    private static Dpi dpiCurrent = Dpi.Unknown;

    public static bool UseDarkIcons
    {
        get => _useDarkIcons;
        set
        {
            if (_useDarkIcons == value)
                return;

            _useDarkIcons = value;
            // Only the list for the current DPI is switched here. A list for another DPI is
            // switched by CurrentImageList when it is next used.
            CurrentImageList.UseDark = _useDarkIcons;
        }
    }

    /// <summary>
    /// Returns null for a null or empty key, or for a name not loaded at the current DPI; each read
    /// of CurrentImageList also re-applies the dark flag.
    /// </summary>
    public static Bitmap GetImage(string key)
    {
        return string.IsNullOrEmpty(key) || !CurrentImageList.ImageList.ContainsKey(key)
            ? null
            : CurrentImageList.ImageList[key];
    }

    /// <summary>
    /// Divides the enum value, not the measured DPI, by 96: Medium gives 120/96 = 1.25, and Large
    /// gives 140/96 ≈ 1.458 even when the screen reports 144.
    /// </summary>
    public static float GetDpiScaleFactor()
    {
        var dpi = GetCurrentDpi();
        return (int) dpi/96f;
    }

    /// <summary>
    /// The result is cached after the first call unless update is true. Thresholds: 96 or less
    /// gives Small, above 96 up to 120 gives Medium, and above 120 gives Large, so 144 maps to
    /// Large.
    /// </summary>
    public static Dpi GetCurrentDpi(bool update = false)
    {
        if (!update && dpiCurrent != Dpi.Unknown)
            return dpiCurrent;

        var dpiValue = GetCurrentDpiX();
        if (dpiValue > 96)
        {
            dpiCurrent = dpiValue > 120 ? Dpi.Large : Dpi.Medium;
        }
        else
        {
            dpiCurrent = Dpi.Small;
        }

        return dpiCurrent;
    }

    private static float GetCurrentDpiX()
    {
        // The horizontal DPI is read from a Graphics created on a 1x1 bitmap.
        using var image = new Bitmap(1, 1);
        using var graphics = Graphics.FromImage(image);
        return graphics.DpiX;
    }

    private static ImageListStruct CurrentImageList
    {
        get
        {
            // In the designer the DPI is pinned to Small on every access, overriding any value
            // detected earlier.
            if (IsInDesignMode())
            {
                dpiCurrent = Dpi.Small;
            }

            if (dpiCurrent == Dpi.Unknown)
                GetCurrentDpi();
            // One ImageListStruct is cached per DPI and created on first use. The ImageListStruct
            // constructor throws for Dpi.Unknown, so dpiCurrent must already be resolved at this
            // point.
            // A kept set takes up the dark setting made while another set was current, or after
            // Dispose.
            if (_imageList != null && _imageList.ContainsKey(dpiCurrent))
            {
                _imageList[dpiCurrent].UseDark = _useDarkIcons;
                return _imageList[dpiCurrent];
            }
            _imageList ??= new Dictionary<Dpi, ImageListStruct>();
            var imageList = new ImageListStruct(dpiCurrent) { UseDark = _useDarkIcons };
            _imageList.Add(dpiCurrent, imageList);
            return _imageList[dpiCurrent];
        }
    }

    private static void FillImageList(ref Dictionary<string, Bitmap> imageList, string namePattern)
    {
        imageList ??= new Dictionary<string, Bitmap>();
        var resources = global::Prinotix.Fusion.Resources.Properties.Resources.ResourceManager;
        // Uses the en-US resource set, loading it if needed and falling back to parent cultures.
        var resourceSet = resources.GetResourceSet(new CultureInfo("en-US"), true, true);
        var flipHorizontal = new Dictionary<string, string>
        {
            {
                "navigate_forward",
                "navigate_back"
            },
            { "sort_asc", "sort_desc" }
        };

        var rotateVertical = new Dictionary<string, string>
        {
            { "sort_asc", "go_to_button" }
        };

        // Removes the size marker from the key: in "sort_asc_xx_" the match "_xx_" is removed,
        // giving "sort_asc".
        const string patternSizes = @"_*\d*_x*_";
        var re = new Regex(patternSizes);

        foreach (DictionaryEntry entry in resourceSet)
        {
            // Entries that are not bitmaps are skipped.
            if (entry.Key == null || entry.Value is not Bitmap)
                continue;
            var key = entry.Key.ToString();
            if (!key.Contains(namePattern))
                continue;
            key = re.Replace(key, string.Empty);
            var img = (Bitmap) entry.Value;
            // Add throws ArgumentException if two resources reduce to the same key, or if a
            // derived name added below already exists as a resource.
            imageList.Add(key, img);
            if (flipHorizontal.Keys.Contains(key))
            {
                var pair = flipHorizontal[key];
                // Cloning keeps RotateFlip from turning the stored original and gives the derived
                // image its own bitmap for inversion and disposal.
                var rotated = (Bitmap) img.Clone();
                // A half turn makes navigate_back from navigate_forward and sort_desc from
                // sort_asc.
                rotated.RotateFlip(RotateFlipType.Rotate180FlipNone);
                imageList.Add(pair, rotated);
            }

            if (!rotateVertical.Keys.Contains(key))
                continue;
            {
                var pair = rotateVertical[key];
                var rotated = (Bitmap) img.Clone();
                // A quarter turn of sort_asc makes go_to_button, so sort_asc yields two derived
                // images.
                rotated.RotateFlip(RotateFlipType.Rotate90FlipNone);
                imageList.Add(pair, rotated);
            }
        }
    }

    /// <summary>
    /// The structs stay in _imageList after this call, and each reloads its bitmaps on its next
    /// use.
    /// </summary>
    public static void Dispose()
    {
        if (_imageList != null)
            foreach (var item in _imageList.Values)
            {
                item.Dispose();
            }

        dpiCurrent = Dpi.Unknown;
    }
    private static bool IsInDesignMode()
    {
        var applicationExecutablePath = Application.ExecutablePath;
        // The check is case-insensitive and only tests whether the executable path contains
        // devenv.exe.
        if (applicationExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Writes to the console a C# property for each PNG file in a folder, then resx data entries
    /// pointing at those files, then a numbered list of keys.
    /// </summary>
    private static void PrintResources()
    {
        var path = @"D:\!!!My_Work\!!!_MyProjects\!_MaxPlugins\!_Project Notes & Design\! New icons\Icons designer\png";
        var files = Directory.GetFiles(path, "*.png");
        // Removes a run of digits, a space, any x's and a space from the file name; the second
        // pattern then turns hyphens and whitespace into underscores.
        const string patternSizes = @"\d* x* ";
        var re = new Regex(patternSizes);
        const string patterReplace = "-|\\s";
        var re2 = new Regex(patterReplace);

        const string formatImg = "public static System.Drawing.Bitmap {0} {{\r\n      get {{\r\n          return Images.GetImage(\"{0}\");\r\n      }}\r\n}}\r\n\r\n";

        var pairs = new Dictionary<string, string>();
        pairs.Add("navigate_forward", "navigate_back");
        pairs.Add("sort_asc", "sort_desc");

        var pairsV = new Dictionary<string, string>
        {
            { "sort_asc", "go_to_button" }
        };
        const string format = "<data name=\"{0}\" type=\"System.Resources.ResXFileRef, System.Windows.Forms\">\r\n  <value>..\\Resources\\{1}.png;System.Drawing.Bitmap, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a</value>\r\n</data>";
        var keys = new List<string>();
        var fileKeys = new List<string>();
        foreach (var file in files)
        {
            var filename = Path.GetFileNameWithoutExtension(file);
            var filename1 = re.Replace(filename, string.Empty);
            filename1 = re2.Replace(filename1, "_");
            // The first file wins for a cleaned name. Every add to keys is paired with an add to
            // fileKeys, so the two lists stay index-aligned for the resx loop.
            if (keys.Contains(filename1))
                continue;
            keys.Add(filename1);
            fileKeys.Add(filename);
            Console.WriteLine(formatImg, filename1);
            if (pairs.Keys.Contains(filename1))
            {
                var val = pairs[filename1];
                keys.Add(val);
                // The derived name is stored against the same source file, so its resx entry
                // refers to the original PNG.
                fileKeys.Add(filename);
                Console.WriteLine(formatImg, val, filename1);
            }
            if (pairsV.Keys.Contains(filename1))
            {
                var val = pairsV[filename1];
                keys.Add(val);
                fileKeys.Add(filename);
                Console.WriteLine(formatImg, val, filename1);
            }
        }

        Console.WriteLine(keys.Count);
        Console.WriteLine();

        var idx = 0;
        foreach (var resxKey in fileKeys)
        {
            Console.WriteLine(format, keys[idx], resxKey);
            idx++;
        }

        // Numbering starts at 1 and skips names found among pairs.Values, which are printed
        // indented without a number; go_to_button from pairsV still gets a number.
        idx = 1;
        foreach (var resourceKey in keys)
        {
            if (pairs.Values.Contains(resourceKey))
            {
                Console.WriteLine("\t\t" + resourceKey);
            }
            else
            {
                Console.WriteLine(idx + "\t" + resourceKey);
                idx++;
            }
        }
    }
}
