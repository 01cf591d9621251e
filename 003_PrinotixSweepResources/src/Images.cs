/*
 * Loads bitmaps from the assembly's resource set for one of three DPI sizes and returns them by a
 * short key. The DPI is measured once and cached. CurrentImageList then builds or reuses an
 * ImageListStruct for that DPI, and its bitmaps are read from the resources on first use. Turning
 * dark icons on or off inverts the colours of those bitmaps in place. Dispose frees the loaded
 * bitmaps and clears the cached DPI, so the next call measures again and reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;

namespace Prinotix.Sweep.Resources
{
    public static class Images
    {
        /// <summary>
        /// One entry per Dpi value. It is created on first use of CurrentImageList, and Dispose
        /// empties the entries' bitmaps but does not remove the entries.
        /// </summary>
        private static Dictionary<Dpi, ImageListStruct> _imageList;
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Unknown means the DPI has not been measured yet. GetCurrentDpi and Dispose are the only
        /// code that changes it.
        /// </summary>
        private static Dpi dpiCurrent = Dpi.Unknown;
        private static bool _useDarkIcons;

        public static bool UseDarkIcons
        {
            get { return _useDarkIcons; }
            set
            {
                if (_useDarkIcons == value) return;
                _useDarkIcons = value;
                // Only the set for the current DPI is inverted now. Any other set picks up the
                // setting the next time it becomes current.
                CurrentImageList.UseDark = _useDarkIcons;
            }
        }

        public static Bitmap GetImage(string key)
        {
            // Returns null for a null, empty or unknown key. Otherwise it returns the shared
            // Bitmap held in the set, so a caller that changes or disposes it affects every later
            // caller.
            return string.IsNullOrEmpty(key) || !CurrentImageList.ImageList.ContainsKey(key)
                ? null
                : CurrentImageList.ImageList[key];
        }

        public static float GetDpiScaleFactor()
        {
            // Uses the enum's numeric value, so Medium gives 120 / 96 = 1.25 and Large gives 140 /
            // 96 ≈ 1.458.
            return (int)GetCurrentDpi() / 96f;
        }

        public static Dpi GetCurrentDpi(bool update = false)
        {
            // The cached value is used unless update is true. A measured result is never Unknown,
            // so after the first call the DPI is not read again until Dispose or an update
            // request.
            if (!update && dpiCurrent != Dpi.Unknown) return dpiCurrent;

            float dpi = GetCurrentDpiX();
            // Values up to 96 map to Small, 97 to 120 to Medium, and anything above 120 to Large.
            // For example, 144 gives Large and 120 gives Medium.
            if (dpi > 96)
            {
                dpiCurrent = dpi > 120 ? Dpi.Large : Dpi.Medium;
            }
            else
            {
                dpiCurrent = Dpi.Small;
            }
            return dpiCurrent;
        }

        private static float GetCurrentDpiX()
        {
            // Both the 1x1 bitmap and the Graphics object are disposed once DpiX has been read.
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                return g.DpiX;
            }
        }

        private static ImageListStruct CurrentImageList
        {
            get
            {
                if (IsInDesignMode()) dpiCurrent = Dpi.Small;

                if (dpiCurrent == Dpi.Unknown)
                {
                    GetCurrentDpi();
                }

                // Each DPI set is built once and then kept for later calls. A kept set takes up
                // the dark setting made while another set was current, or after Dispose.
                if (_imageList != null && _imageList.ContainsKey(dpiCurrent))
                {
                    _imageList[dpiCurrent].UseDark = _useDarkIcons;
                    return _imageList[dpiCurrent];
                }

                if (_imageList == null)
                {
                    _imageList = new Dictionary<Dpi, ImageListStruct>();
                }

                // The bitmaps themselves load lazily on first access to ImageList, or at once when
                // dark icons are on.
                ImageListStruct p = new ImageListStruct(dpiCurrent) { UseDark = _useDarkIcons };
                _imageList.Add(dpiCurrent, p);
                return _imageList[dpiCurrent];
            }
        }

        private class ImageListStruct
        {
            /// <summary>
            /// Keys in this list keep their stored colours when dark mode inverts the rest of the
            /// set.
            /// </summary>
            private readonly List<string> _excludeInvert;

            private readonly string namePattern;
            private bool _useDark;
            private Dictionary<string, Bitmap> _images;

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
                // Each marker selects one size set in FillImageList. None of the three is a
                // substring of another, so "_x_" never matches a name that contains "_xx_".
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
                        throw new ArgumentOutOfRangeException(nameof(dpi), dpi, null);
                }
            }

            public Dpi Dpi { get; private set; }

            /// <summary>
            /// The first read loads the resource bitmaps. Later reads return the same dictionary
            /// until Dispose sets it back to null.
            /// </summary>
            public Dictionary<string, Bitmap> ImageList
            {
                get
                {
                    if (_images != null) return _images;
                    _images = new Dictionary<string, Bitmap>();
                    FillImageList(ref _images, namePattern);
                    return _images;
                }
            }

            public bool UseDark
            {
                get { return _useDark; }
                set
                {
                    // Inverting twice gives the original colours back (255 - (255 - v) = v). This
                    // guard stops a repeated value from undoing the last inversion.
                    if (_useDark == value) return;
                    _useDark = value;
                    // Reading ImageList forces the bitmaps to load first, so there is something to
                    // invert.
                    Dictionary<string, Bitmap> copy = ImageList;
                    // Uses the class-wide lock, so two sets never invert at the same time.
                    lock (_lockObject)
                    {
                        foreach (KeyValuePair<string, Bitmap> item in copy)
                        {
                            if (_excludeInvert.Contains(item.Key)) continue;
                            Invert(item.Value);
                        }
                    }
                }
            }

            public void Dispose()
            {
                if (_images == null) return;
                foreach (Bitmap bitmap in _images.Values)
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }
                _images.Clear();
                _images = null;
                // The bitmaps reload as stored, not inverted.
                _useDark = false;
            }
        }

        public enum Dpi
        {
            [Description("20")] Unknown = 0,
            [Description("20")] Small = 96,
            [Description("24")] Medium = 120,
            [Description("30")] Large = 140
        }

        /// <summary>
        /// Adds each Bitmap resource whose name contains namePattern, under its name with the size
        /// suffix removed. Some images also get rotated copies stored under a second key.
        /// </summary>
        private static void FillImageList(ref Dictionary<string, Bitmap> imageList, string namePattern)
        {
            if (imageList == null)
            {
                imageList = new Dictionary<string, Bitmap>();
            }
            // With createIfNotExists and tryParents both true, the set falls back to parent
            // cultures when no en-US resources exist.
            ResourceSet resourceSet = Properties.Resources.ResourceManager.GetResourceSet(new CultureInfo("en-US"), true, true);
            Dictionary<string, string> pairsRotate = new Dictionary<string, string>
            {
                {"navigate_forward", "navigate_back"},
                {"sort_asc", "sort_desc"}
            };
            Dictionary<string, string> pairs90 = new Dictionary<string, string>
            {
                {"sort_asc", "go_to_button"}
            };
            // Removes the size tag together with any digits before it. A name like
            // "sort_asc_16_x_" becomes "sort_asc". A single underscore between words does not
            // match, because the pattern needs a second underscore.
            Regex regex = new Regex("_*\\d*_x*_");
            foreach (DictionaryEntry entry in resourceSet)
            {
                if (entry.Key == null) continue;
                Bitmap bmp = entry.Value as Bitmap;
                if (bmp == null) continue;
                string key = entry.Key.ToString();
                // Skips non-Bitmap resources and those tagged for other DPI sizes.
                if (!key.Contains(namePattern)) continue;
                key = regex.Replace(key, string.Empty);
                // Dictionary.Add throws ArgumentException when two resources reduce to the same
                // key, or when a derived key already exists.
                imageList.Add(key, bmp);

                // A 180-degree rotated clone provides the opposite icon, so "navigate_back" comes
                // from "navigate_forward". The clone is a separate Bitmap that is inverted and
                // disposed on its own.
                if (pairsRotate.Keys.Contains(key))
                {
                    string pair = pairsRotate[key];
                    Bitmap rotate180 = (Bitmap)bmp.Clone();
                    rotate180.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    imageList.Add(pair, rotate180);
                }
                // "sort_asc" is in both tables, so it yields two extra images: a 180-degree copy
                // and a 90-degree copy.
                if (pairs90.Keys.Contains(key))
                {
                    string pair = pairs90[key];
                    Bitmap rotate90 = (Bitmap)bmp.Clone();
                    rotate90.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    imageList.Add(pair, rotate90);
                }
            }
        }
        
        internal static unsafe void Invert(Bitmap bm)
        {
            if (bm == null) return;
            // Locks the bitmap as 32bpp ARGB whatever its stored format. In memory each pixel is
            // then four bytes in B, G, R, A order.
            BitmapData bitmapData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            if (bitmapData != null)
            {
                int stride = bitmapData.Stride;
                byte* ptr = (byte*)(void*)bitmapData.Scan0;
                if (ptr != null)
                {
                    // The difference between stride and the bytes used per row. It is added after
                    // each row so the pointer lands on the next row's first pixel.
                    int rowPadding = stride - bm.Width * 4;
                    for (int i = 0; i < bm.Height; i++)
                    {
                        for (int j = 0; j < bm.Width; j++)
                        {
                            *ptr = (byte)(255 - *ptr);
                            // The first three bytes (blue, green, red) are replaced by 255 minus
                            // their value, and alpha is left as is. For example, opaque white
                            // becomes opaque black and transparent areas stay transparent.
                            ptr[1] = (byte)(255 - ptr[1]);
                            ptr[2] = (byte)(255 - ptr[2]);
                            ptr += 4;
                        }
                        ptr += rowPadding;
                    }
                }
            }
            bm.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Sets every pixel's blue, green and red to newColor and keeps each pixel's alpha. The
        /// image keeps its shape and becomes a single colour.
        /// </summary>
        private static unsafe void ChangeColor(Bitmap bm, Color newColor)
        {
            if (bm == null) return;
            BitmapData bitmapData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            if (bitmapData != null)
            {
                int stride = bitmapData.Stride;
                byte* ptr = (byte*)(void*)bitmapData.Scan0;
                if (ptr != null)
                {
                    int rowPadding = stride - bm.Width * 4;
                    for (int i = 0; i < bm.Height; i++)
                    {
                        for (int j = 0; j < bm.Width; j++)
                        {
                            *ptr = newColor.B;
                            ptr[1] = newColor.G;
                            ptr[2] = newColor.R;
                            ptr += 4;
                        }
                        ptr += rowPadding;
                    }
                }
            }
            bm.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Frees the bitmaps of every built set but keeps the set objects, so each one reloads its
        /// images on its next access.
        /// </summary>
        public static void Dispose()
        {
            if (_imageList != null)
            {
                foreach (ImageListStruct v in _imageList.Values)
                {
                    v.Dispose();
                }
            }
            // Forces a fresh DPI measurement on the next call to CurrentImageList or
            // GetCurrentDpi.
            dpiCurrent = Dpi.Unknown;
        }

        private static bool IsInDesignMode()
        {
            return false;
        }
    }
}
