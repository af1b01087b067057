/*
 * Checks a proposed installation folder. Setting Path recomputes CurrentPathState at once, and
 * CreateFolder can turn a missing folder into a usable one. The single instance reads the product
 * description from InstructionLoader when first created, so the loader must already hold a product
 * before GetInstance is called.
 */
namespace InstHostWpf.Services
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    using InstGlobal;

    using InstInterface;

    using SupportLib;

    class PathValidationService
    {
        private static PathValidationService instance;

        private string path;
        private ProductDescription productDescription;

        public string Path
        {
            get
            {
                return this.path;
            }

            set
            {
                this.path = value;
                this.CurrentPathState = this.CalculatePathState();
            }
        }

        public bool EmptyFolderValidation { get; set; }

        public PathState CurrentPathState { get; private set; }

        private PathValidationService()
        {
            this.productDescription = InstructionLoader.GetInstance().product.ProductDescription;

            this.Path = "";
        }

        public static PathValidationService GetInstance()
        {
            return instance ?? (instance = new PathValidationService());
        }

        /// <summary>
        /// Acts only in the FolderNotFound state, and it marks the new folder Correct without
        /// checking disk space.
        /// </summary>
        public bool CreateFolder()
        {
            if (this.CurrentPathState == PathState.FolderNotFound)
            {
                try
                {
                    Directory.CreateDirectory(this.Path);
                    this.CurrentPathState = PathState.Correct;
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Write(string.Empty, e);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private PathState CalculatePathState()
        {
            try
            {
                var illegalPathCharEx = new Regex("[^a-zA-Z0-9_ \\:\\;\\^\\$\\#\\@\\%\\!\\.\\,\\-\\+\\=\\'\\\\\\(\\)\\[\\]\\/]");

                // Rejected when the path is shorter than 3 characters, its second character is not
                // a colon, or any character falls outside the allowed ASCII letters, digits, space
                // and listed punctuation. "C:\Games" passes, while "\\server\share" fails at the
                // colon check. An existing folder then goes to the space check, and anything else
                // becomes FolderNotFound.
                if (this.Path.Length < 3 || this.Path[1] != ':' || illegalPathCharEx.IsMatch(this.Path))
                {
                    return PathState.Incorrect;
                }
                else if (Directory.Exists(this.Path))
                {
                    return this.IsEnoughMemory() ? PathState.Correct : PathState.NotEnoughMemory;
                }
                else
                {
                    return PathState.FolderNotFound;
                }
            }
            catch (Exception e)
            {
                Logger.Write("检测安装路径出错", e);
                return PathState.Incorrect;
            }
        }

        private bool IsEnoughMemory()
        {
            try
            {
                // The drive name is the text before the first colon.
                var drive = new DriveInfo(this.Path.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0]);

                // Free bytes are integer-divided down to whole MiB and compared with ProductSize,
                // and equality counts as not enough. For example, 2,621,440,000 bytes gives 2500,
                // which fails against a ProductSize of 2500.
                if ((drive.AvailableFreeSpace / (1024 * 1024)) <= this.productDescription.ProductSize)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Write("检测有效磁盘空间出错", e);
                return false;
            }
        }
    }
}
