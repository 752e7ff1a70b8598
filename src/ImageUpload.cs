/*
 * One queued image: its source path, a title taken from the file name, the rotation, and the temp
 * copy, size and uploaded flag set during upload.
 */
namespace SelnoVan {
    public class ImageUpload {
        public ImageUpload( string file ) {
            _File = file;
            _Title = FileUtils.GetFileNameNoExt( file );
            _Uploaded = false;
        }
        
        public string _File;
        public string _Title;
        public int _Size;

        public string _UploadFile;
        public bool _Uploaded;
        public int _Rotate = 0;     // Rotation angle (90, 180, 270)
    }
}
