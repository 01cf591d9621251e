/*
 * Routes license activation and error-text lookup for each Product.Plugin to that product's own
 * native license library through P/Invoke. ApplyLicense passes a key file path and gets an integer
 * result code back. GetErrorMessage turns such a code into a pointer to native text, so the two
 * are used as a pair with the same plugin. Every nested class binds the same two entry points and
 * differs only in the DLL name, which is resolved and loaded on the first call into it.
 */
using System;
using System.Runtime.InteropServices;

namespace Prinotix.SweepProfile {
    internal static class License {
        /// <summary>
        /// Picks the binding by plugin and returns the library's code unchanged; no code is
        /// interpreted here. Plugin.Unknown or any undefined value throws
        /// ArgumentOutOfRangeException. A missing DLL or entry point surfaces as
        /// DllNotFoundException or EntryPointNotFoundException at the call.
        /// </summary>
        public static int ApplyLicense(Product.Plugin plugin, string file) {
            switch (plugin) {
                case Product.Plugin.ProjectManager:
                    return ProjectManager.ApplyLicense(file);
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.ApplyLicense(file);
                case Product.Plugin.FilePathFinderPro:
                    return FilePathFinderPro.ApplyLicense(file);
                case Product.Plugin.BatchRenderRelink:
                    return BatchRenderRelink.ApplyLicense(file);
                case Product.Plugin.FilePathFinderLight:
                    return FilePathFinderLight.ApplyLicense(file);
                case Product.Plugin.ModelsManager:
                    return ModelsManager.ApplyLicense(file);
                case Product.Plugin.MaterialsManager:
                    return MaterialsManager.ApplyLicense(file);
                case Product.Plugin.SweepProfile:
                    return SweepProfile.ApplyLicense(file);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        /// <summary>
        /// Same dispatch as ApplyLicense. The returned IntPtr points to unmanaged memory, and
        /// callers convert it to text themselves because this class does not marshal it.
        /// </summary>
        public static IntPtr GetErrorMessage(Product.Plugin plugin, int code) {
            switch (plugin) {
                case Product.Plugin.ProjectManager:
                    return ProjectManager.GetErrorMessage(code);
                case Product.Plugin.ProjectManager_3:
                    return ProjectManager_3.GetErrorMessage(code);
                case Product.Plugin.FilePathFinderPro:
                    return FilePathFinderPro.GetErrorMessage(code);
                case Product.Plugin.BatchRenderRelink:
                    return BatchRenderRelink.GetErrorMessage(code);
                case Product.Plugin.FilePathFinderLight:
                    return FilePathFinderLight.GetErrorMessage(code);
                case Product.Plugin.ModelsManager:
                    return ModelsManager.GetErrorMessage(code);
                case Product.Plugin.MaterialsManager:
                    return MaterialsManager.GetErrorMessage(code);
                case Product.Plugin.SweepProfile:
                    return SweepProfile.GetErrorMessage(code);
                default:
                    throw new ArgumentOutOfRangeException(nameof(plugin), plugin, null);
            }
        }

        #region Nested type: BatchRenderRelink

        /// <summary>
        /// Bindings for the Batch Render&amp;Relink license library; the other nested classes
        /// repeat this shape with their own DLL name.
        /// </summary>
        private static class BatchRenderRelink {
            private const string LICENSE_DLL = "BatchRenderRelink.License.dll";

            /// <summary>
            /// CharSet.Auto marshals the path as UTF-16 on current Windows, and SetLastError keeps
            /// the native error for Marshal.GetLastWin32Error after the call. No calling convention
            /// is given, so the platform default (stdcall on x86) applies.
            /// </summary>
            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            /// <summary>
            /// Declared Cdecl, unlike ApplyLicense, so the caller cleans the stack; either
            /// convention has to match how the DLL exports the function.
            /// </summary>
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }

        #endregion

        #region Nested type: FilePathFinderLight

        /// <summary>
        /// Same two bindings, loaded from the FilePathFinder Light library.
        /// </summary>
        private static class FilePathFinderLight {
            private const string LICENSE_DLL = "FilePathFinderLight.License.dll";

            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }

        #endregion

        #region Nested type: FilePathFinderPro

        /// <summary>
        /// Same two bindings, loaded from the FilePathFinder PRO library.
        /// </summary>
        private static class FilePathFinderPro {
            private const string LICENSE_DLL = "FilePathFinderPro.License.dll";

            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }

        #endregion

        #region Nested type: MaterialsManager

        /// <summary>
        /// Same two bindings, loaded from the Materials Manager library.
        /// </summary>
        private static class MaterialsManager {
            private const string LICENSE_DLL = "MaterialsManager.License.dll";

            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }

        #endregion

        #region Nested type: ModelsManager

        /// <summary>
        /// Same two bindings, loaded from the Models Manager library.
        /// </summary>
        private static class ModelsManager {
            private const string LICENSE_DLL = "ModelsManager.License.dll";
            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }

        #endregion

        #region Nested type: ProjectManager

        /// <summary>
        /// Same two bindings, loaded from the Project Manager library.
        /// </summary>
        private static class ProjectManager {
            private const string LICENSE_DLL = "ProjectManager.License.dll";
            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }

        #endregion

        #region Nested type: ProjectManager_3

        /// <summary>
        /// Same two bindings, loaded from the ProjectManager_3 library.
        /// </summary>
        private static class ProjectManager_3 {
            private const string LICENSE_DLL = "ProjectManager_3.License.dll";
            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }

        #endregion

        #region Nested type: SweepProfile

        /// <summary>
        /// Same two bindings, loaded from the Sweep Profile library.
        /// </summary>
        private static class SweepProfile {
            private const string LICENSE_DLL = "SweepProfile.License.dll";
            [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int ApplyLicense(String file);
            [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetErrorMessage(int code);
        }


        #endregion
    }
}
