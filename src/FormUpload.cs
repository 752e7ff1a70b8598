/*
 * Shows a dialog that prepares a list of images and posts them one by one to the signed-in site,
 * with progress bars and a running log. Loading the form queues DoAll on the thread pool. DoAll
 * first runs ComputeSize, which writes a temporary upload copy of each image (rotated and shrunk
 * when needed) and totals their sizes, then runs UploadPics to send each copy as a multipart POST.
 * The worker reaches the UI only through Invoke. It shares with the UI the volatile _Stop flag,
 * the _LogText buffer guarded by a lock, and the counters read by UpdateProgress. DoAll signals
 * _Event when it ends; Cancel and form closing wait on it before DeleteFiles removes the temporary
 * copies.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using System.Text;
using System.Threading;
using System.IO;
using System.Net;
using System.Web;
using System.Collections.Specialized;

namespace SelnoVan {
    /// <summary>
    /// Summary description for FormUpload.
    /// </summary>
    public class FormUpload : System.Windows.Forms.Form {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtFiles;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ProgressBar progressFiles;
        private System.Windows.Forms.ProgressBar progressSize;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.TextBox txtLog;

        private ArrayList _Images = null;
        private static int _ImageResizeThreshold = 3200;
        private static int _ImageResizeTarget = 2500;
        private System.Windows.Forms.TextBox txtSize;

        /// <summary>
        /// _CurImage counts images processed during ComputeSize, is reset to 0 at its end, and then
        /// counts images uploaded. Sizes are in bytes.
        /// </summary>
        private int _CurImage = 0;
        private int _TotalImages = 0;
        private int _TotalSize = 0;
        private int _CurSize = 0;
        /// <summary>
        /// Set once when the type is first used, so every upload made in the same process shares
        /// one batch number in the request URL.
        /// </summary>
        private static string batchNum = DateTime.Now.Ticks.ToString();
        /// <summary>
        /// Set to ask the worker to stop, on sign-in failure, and once the worker has finished,
        /// which tells FormUpload_Closing there is nothing left to cancel.
        /// </summary>
        private volatile bool _Stop = false;

        /// <summary>
        /// Signaled by DoAll when the worker ends, even after an exception.
        /// </summary>
        private ManualResetEvent _Event = null;
    
        private StringBuilder _LogText = null;
        /// <summary>
        /// Holds the request only while the worker waits on GetResponse, so that btnCancel_Click
        /// can abort that wait.
        /// </summary>
        private HttpWebRequest _Req = null;

        private CheckBox chkCloseOnSuccess;
        private bool _CloseSelnoVan = false;
        /// <summary>
        /// Cleared when any image fails to upload; it decides between OK and Cancel as the dialog
        /// result.
        /// </summary>
        private bool _AllSuccess = true;

        private string _AlbumPath = null;
        private Auth _Auth = null;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Fills the counters and controls from the arguments; the work itself starts in
        /// FormUpload_Load. Setting the checkbox from the stored preference raises CheckedChanged
        /// when the value changes, which writes the same value back.
        /// </summary>
        public FormUpload(Auth auth, ArrayList images, string album) {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
     
            _LogText = new StringBuilder();

            _Auth = auth;
            _Images = images;
            _TotalImages = images.Count;
            
            _AlbumPath = album;

            txtFiles.Text = "0 / " + _TotalImages.ToString();    
            txtSize.Text = "Calculating...";

            chkCloseOnSuccess.Checked = UploaderPref.GetEntryBool( "CloseOnSuccess" );

            progressFiles.Value = 0;
            progressFiles.Maximum = _TotalImages;

            progressSize.Value = 0;

            _Event = new ManualResetEvent( false );
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        
        #region Windows Form Designer generated code
        
        /// <summary>
        /// The placeholder texts and progress values set here are replaced by the constructor and
        /// by UpdateProgress.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( FormUpload ) );
            this.label1 = new System.Windows.Forms.Label();
            this.txtFiles = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtSize = new System.Windows.Forms.TextBox();
            this.progressFiles = new System.Windows.Forms.ProgressBar();
            this.progressSize = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.chkCloseOnSuccess = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 8, 8 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 48, 16 );
            this.label1.TabIndex = 0;
            this.label1.Text = "Files:";
            // 
            // txtFiles
            // 
            this.txtFiles.Location = new System.Drawing.Point( 72, 8 );
            this.txtFiles.Name = "txtFiles";
            this.txtFiles.ReadOnly = true;
            this.txtFiles.Size = new System.Drawing.Size( 80, 20 );
            this.txtFiles.TabIndex = 1;
            this.txtFiles.Text = "0/0";
            this.txtFiles.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFiles.TextChanged += new System.EventHandler( this.txtFiles_TextChanged );
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 8, 32 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 56, 16 );
            this.label2.TabIndex = 2;
            this.label2.Text = "Size (KB):";
            // 
            // txtSize
            // 
            this.txtSize.Location = new System.Drawing.Point( 72, 32 );
            this.txtSize.Name = "txtSize";
            this.txtSize.ReadOnly = true;
            this.txtSize.Size = new System.Drawing.Size( 80, 20 );
            this.txtSize.TabIndex = 3;
            this.txtSize.Text = "13037/24932";
            this.txtSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // progressFiles
            // 
            this.progressFiles.Location = new System.Drawing.Point( 160, 8 );
            this.progressFiles.Name = "progressFiles";
            this.progressFiles.Size = new System.Drawing.Size( 255, 23 );
            this.progressFiles.Step = 1;
            this.progressFiles.TabIndex = 4;
            this.progressFiles.Value = 25;
            // 
            // progressSize
            // 
            this.progressSize.Location = new System.Drawing.Point( 160, 32 );
            this.progressSize.Name = "progressSize";
            this.progressSize.Size = new System.Drawing.Size( 255, 23 );
            this.progressSize.Step = 1;
            this.progressSize.TabIndex = 5;
            this.progressSize.Value = 33;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point( 352, 360 );
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
            // 
            // btnOk
            // 
            this.btnOk.Enabled = false;
            this.btnOk.Location = new System.Drawing.Point( 272, 360 );
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size( 75, 23 );
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler( this.btnOk_Click );
            // 
            // txtLog
            // 
            this.txtLog.BackColor = System.Drawing.Color.White;
            this.txtLog.Location = new System.Drawing.Point( 8, 88 );
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size( 416, 264 );
            this.txtLog.TabIndex = 8;
            this.txtLog.Text = "Log:";
            // 
            // chkCloseOnSuccess
            // 
            this.chkCloseOnSuccess.Location = new System.Drawing.Point( 8, 360 );
            this.chkCloseOnSuccess.Name = "chkCloseOnSuccess";
            this.chkCloseOnSuccess.Size = new System.Drawing.Size( 248, 24 );
            this.chkCloseOnSuccess.TabIndex = 10;
            this.chkCloseOnSuccess.Text = "Close SelnoVan on success.";
            this.chkCloseOnSuccess.CheckedChanged += new System.EventHandler( this.chkCloseOnSuccess_CheckedChanged );
            // 
            // FormUpload
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size( 432, 390 );
            this.Controls.Add( this.chkCloseOnSuccess );
            this.Controls.Add( this.txtLog );
            this.Controls.Add( this.btnOk );
            this.Controls.Add( this.btnCancel );
            this.Controls.Add( this.progressSize );
            this.Controls.Add( this.progressFiles );
            this.Controls.Add( this.txtSize );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.txtFiles );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpload";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Uploading images";
            this.Load += new System.EventHandler( this.FormUpload_Load );
            this.Closing += new System.ComponentModel.CancelEventHandler( this.FormUpload_Closing );
            this.ResumeLayout( false );
            this.PerformLayout();
            
        }
        #endregion

        /// <summary>
        /// OK is enabled only by UploadDone, so the result reports whether every image was
        /// uploaded.
        /// </summary>
        private void btnOk_Click( object sender, System.EventArgs e ) {
            DialogResult = _AllSuccess ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        private void txtFiles_TextChanged( object sender, System.EventArgs e ) {
        
        }

        /// <summary>
        /// Runs on the UI thread. The size bar counts kilobytes plus one, so its Maximum is never
        /// 0: with _TotalSize 5000 and _CurSize 2048, Maximum is 5, Value is 3 and the text reads
        /// "2 / 4 KB". The file count text is capped at the total. The log is copied under the same
        /// lock that AddLog writes under, then scrolled to its end.
        /// </summary>
        private void UpdateProgress() {    
            progressSize.Maximum = 1 + _TotalSize / 1024;
            progressSize.Value = Math.Min( 1 + _CurSize / 1024, progressSize.Maximum );
            txtSize.Text = ( _CurSize / 1024 ).ToString() + " / " + ( _TotalSize / 1024 ).ToString() + " KB";
            
            progressFiles.Maximum = _TotalImages;
            progressFiles.Value = Math.Min( _CurImage, progressFiles.Maximum );
            
            if( _CurImage < _TotalImages )
                txtFiles.Text = _CurImage.ToString() + " / " + _TotalImages.ToString();
            else
                txtFiles.Text = _TotalImages.ToString() + " / " + _TotalImages.ToString();

            lock( _LogText ) {
                txtLog.Text = _LogText.ToString();
                
                txtLog.Select( txtLog.Text.Length, 0 );
                txtLog.ScrollToCaret();
            }
        }

        /// <summary>
        /// Appends under the lock, then refreshes the whole display through Invoke. Invoke blocks a
        /// calling worker until the UI thread has run UpdateProgress; when called from the UI
        /// thread it runs the update directly.
        /// </summary>
        private void AddLog( string text ) {
            lock( _LogText ) {
                _LogText.Append( text + "\r\n" );
            }

            this.Invoke( new MethodInvoker( UpdateProgress ) );
        }

        private void ComputeSize() {
            AddLog( "Processing images..." );
            foreach( ImageUpload image in _Images ) {
                // GetTempFileName creates an empty file, so every exit path below deletes it
                // unless it becomes the image's upload copy.
                string destFilename = Path.GetTempFileName();

                AddLog( "\t" + image._File );
                
                if( _Stop ) {
                    Debug.WriteLine( "Force Stop on ComputeSize." );
                    FileUtils.DeleteFile( destFilename );
                    return;
                }

                Bitmap bitmap = null;
                
                try {
                    bitmap = new Bitmap( image._File );

                    // Only 90, 180 and 270 rotate the bitmap. Any other non-zero _Rotate still
                    // takes the re-encode branch below, without rotating.
                    if( image._Rotate == 90 )
                        bitmap.RotateFlip( RotateFlipType.Rotate90FlipNone );
                    else if( image._Rotate == 180 )
                        bitmap.RotateFlip( RotateFlipType.Rotate180FlipNone );
                    else if( image._Rotate == 270 )
                        bitmap.RotateFlip( RotateFlipType.Rotate270FlipNone );
                    
                    // Rotated images and images over 3200 pixels on a side are re-encoded, as JPEG
                    // at quality 85 within 2500 pixels. Anything else is copied byte for byte.
                    if( image._Rotate != 0 || bitmap.Width > _ImageResizeThreshold || bitmap.Height > _ImageResizeThreshold ) {
                        int maxWidth = _ImageResizeTarget, maxHeight = _ImageResizeTarget;

                        // When SaveResize returns false, the image gets no upload copy and its
                        // size is not counted, but _CurImage still advances after the finally
                        // block.
                        if( ImageUtils.SaveResize( bitmap, destFilename, ref maxWidth, ref maxHeight, System.Drawing.Imaging.ImageFormat.Jpeg, 85 ) ) {
                            image._UploadFile = destFilename;
                            image._Size = FileUtils.GetFileSizeOnDisk( destFilename );
                            _TotalSize += image._Size;
                        }
                    }
                    else {
                        // Disposed and nulled here so the finally block does not dispose it a
                        // second time.
                        bitmap.Dispose();
                        bitmap = null;

                        FileUtils.CopyFile( image._File, destFilename );
                        
                        image._UploadFile = destFilename;
                        image._Size = FileUtils.GetFileSizeOnDisk( image._UploadFile );
                        _TotalSize += image._Size;
                    }
                } 
                catch( Exception ) {
                    // Skip over that image.
                    continue;
                }
                finally {
                    if( bitmap != null )
                        bitmap.Dispose();
                    // A temp file that did not become the upload copy is removed here, as
                    // DeleteFiles only knows the recorded ones.
                    if( image._UploadFile != destFilename )
                        FileUtils.DeleteFile( destFilename );
                }
                // A caught exception continues the loop before this point, after the finally block
                // has run, so failed images are counted in neither _CurImage nor _TotalSize.
                _CurImage++;
                Debug.WriteLine( "Processed image." );
                if( _Stop )
                    return;

                this.Invoke( new MethodInvoker( UpdateProgress ) );
            }

            AddLog( "Total images: " + _TotalImages );
            AddLog( "Total size: " + ( _TotalSize / 1024 ) + " KB" );

            // Reset so the upload phase counts uploaded images from zero against the same
            // _TotalImages.
            _CurImage = 0;
        }

        /// <summary>
        /// Posts each prepared copy to one URL built from the site, the batch number and the
        /// URL-encoded album path. Only an HTTP 200 counts as success. Every other outcome that
        /// does not stop the loop, including a caught exception, marks the image failed, clears
        /// _AllSuccess and moves on to the next image.
        /// </summary>
        private void UploadPics() {
            Debug.WriteLine( _AlbumPath );
            
            string url = "https://" + _Auth.Site + "/_ajax2.xml?cmd=upload&sc=img&bn=" + batchNum + "&p=" + HttpUtils.UrlEncode( _AlbumPath );

            foreach( ImageUpload image in _Images ) {
                if( _Stop )
                    return;

                bool success = false;
                Stream stream = null;
                HttpWebResponse response = null;
                try {
                    _Req = null;
                    HttpWebRequest req = HttpUtils.CreateWebRequest( url );
                    // The session travels as a Cookie header built from _Auth.SessionId.
                    req.Headers["Cookie"] = "ASP.NET_SessionId=" + _Auth.SessionId;
                    req.Headers["Pragma"] = "no-cache";
                    req.Method = "POST";

                    NameValueCollection nvc = new NameValueCollection();
                    nvc["Title"] = image._Title;
                    
                    ArrayList files = new ArrayList();
                    // The Triplet carries the temp copy path, the original path and "Image" to
                    // GetMultipartFormDataBody.
                    files.Add( new Triplet( image._UploadFile, image._File, "Image" ) );


                    AddLog( "Uploading: " + image._File );

                    string boundary;
                    // The boundary chosen while building the body must be the one named in
                    // ContentType. ContentLength must equal the body length and is set before the
                    // request stream is opened.
                    byte[] body = HttpUtils.GetMultipartFormDataBody( nvc, files, out boundary );
                    req.ContentType = "multipart/form-data; boundary=" + boundary;
                    req.ContentLength = body.LongLength;

                    // Upload it
                    stream = req.GetRequestStream();
                    stream.Write( body, 0, body.Length );
                    stream.Close();
                    stream = null;

                    // Returning here or below still runs the finally block, but skips the failure
                    // bookkeeping after it.
                    if( _Stop )
                        return;

                    // _Req is exposed only around GetResponse. If btnCancel_Click aborts the
                    // request, GetResponse throws a WebException with no response, which leads to
                    // the failure path.
                    _Req = req;
                    response = (HttpWebResponse)_Req.GetResponse();
                    _Req = null;

                    // GetResponse throws for error statuses, so a non-200 status here is some
                    // other non-error code. The image then stays unmarked and counts as failed.
                    if( response.StatusCode == HttpStatusCode.OK ) {
                        image._Uploaded = true;
                        _CurSize += image._Size;
                        _CurImage++;
                        AddLog( "\t...done." );
                        success = true;
                    }

                    if( _Stop )
                        return;
                }
                catch( WebException iex ) {
                    // On forbidden error we will re-sign in.
                    response = (HttpWebResponse)iex.Response;
                    // A 403 triggers a new sign-in through _Auth.ExecuteAndWait. If that succeeds,
                    // the loop goes on with the next image and this one still counts as failed. If
                    // it fails, the whole run stops.
                    if( response != null && response.StatusCode == HttpStatusCode.Forbidden ) {
                        if( !_Auth.ExecuteAndWait() ) {
                            AddLog( "Failed to sign in to site." );
                            _Stop = true;
                            return;
                        }
                    }

                    // Closed and nulled here so the finally block does not close it again.
                    if( response != null )
                        response.Close();
                    response = null;
                }
                catch( Exception ex ) {
                    // Skip that image.
                    Debug.WriteLine( ex.ToString() );
                }
                finally {
                    if( response != null ) response.Close();
                    response = null;

                    if( stream != null ) stream.Close();
                    stream = null;
                }

                if( !success ) {
                    _AllSuccess = false;

                    AddLog( "\t...FAILED!" );
                }
            }
        }

        /// <summary>
        /// Worker entry point, run on a thread-pool thread. The finally block ensures _Event is set
        /// even if a phase throws, so the UI's waiting loops always end. UploadDone is invoked only
        /// when nothing asked to stop. Setting _Stop afterwards marks the worker as finished for
        /// FormUpload_Closing.
        /// </summary>
        private void DoAll( object state ) {
            try {
                ComputeSize();
                if( !_Stop ) {
                    UploadPics();
                }
            }
            finally {
                _Event.Set();
            }
            Debug.WriteLine( "Signaling" );
            if( !_Stop ) {
                this.Invoke( new MethodInvoker( UploadDone ) );
            }
            _Stop = true;

        }

        /// <summary>
        /// Runs on the UI thread. The size bar is filled to the total even if some images failed.
        /// _Stop is set before the Close below, so that close passes through FormUpload_Closing
        /// without a prompt.
        /// </summary>
        private void UploadDone() {
            _CurSize = _TotalSize;
            AddLog( "Upload complete." );
            
            _Stop = true;
            btnCancel.Enabled = false;
            btnOk.Enabled = true;
            chkCloseOnSuccess.Enabled = false;

            if( chkCloseOnSuccess.Checked ) {
                _CloseSelnoVan = true;
                DialogResult = _AllSuccess ? DialogResult.OK : DialogResult.Cancel;
                Close();
            }
        }
        #region Event handlers

        private void FormUpload_Load( object sender, System.EventArgs e ) {
            // The worker starts only after the form has loaded, so its Invoke calls have a window
            // handle to run on.
            ThreadPool.QueueUserWorkItem( new WaitCallback( DoAll ) );
        }

        /// <summary>
        /// Aborts any pending response wait so the worker is not stuck on the network, then sets
        /// _Stop and waits for the worker before closing. Closing then finds _Stop set, skips the
        /// prompt and only deletes the temp files.
        /// </summary>
        private void btnCancel_Click( object sender, System.EventArgs e ) {
            if( _Req != null ) {
                try {
                    _Req.Abort();
                }
                catch( Exception ex ) {
                    Debug.WriteLine( ex.ToString() );
                }
            }
            Debug.WriteLine( "btnCancel_Click" );
            _Stop = true;
            AddLog( "Cancelling..." );
            DialogResult = DialogResult.Cancel;
            btnCancel.Enabled = false;
            // Waits for the worker to finish, handling its Invoke calls (AddLog, progress) in the
            // meantime so that they cannot deadlock against this wait.
            while( !_Event.WaitOne( 50, false ) )
                Application.DoEvents();
            Close();
        }

        /// <summary>
        /// Prompts only while the worker is still running, and answering No cancels the close.
        /// Every close that goes through ends by deleting the temporary upload copies.
        /// </summary>
        private void FormUpload_Closing( object sender, System.ComponentModel.CancelEventArgs e ) {
            Debug.WriteLine( "FormUpload_Closing" );
            if( !_Stop ) {
                DialogResult result = MessageBox.Show( this, "Are you sure you want to cancel?\r\nClick 'No' to continue uploading.", "Cancel Upload", 
                    MessageBoxButtons.YesNo );
                if( result == DialogResult.No ) {
                    e.Cancel = true;
                    return;
                }

                btnCancel.Enabled = false;
                Debug.WriteLine( "Stopping... (FormUpload_Closing)" );
                _Stop = true;
                AddLog( "Cancelling..." );
                // Same wait as in btnCancel_Click, handling the worker's Invoke calls.
                while( !_Event.WaitOne( 50, false ) )
                    Application.DoEvents();
            }
            DeleteFiles();
        }

        /// <summary>
        /// Deletes each recorded upload copy and clears its path and size, including the copies of
        /// images that were already uploaded.
        /// </summary>
        private void DeleteFiles() {
            Debug.WriteLine( "DeleteFiles()" );
            foreach( ImageUpload image in _Images ) {
                FileUtils.DeleteFile( image._UploadFile );
                image._UploadFile = null;
                image._Size = 0;
            }
        }
        #endregion

        /// <summary>
        /// Saves the preference as soon as the box changes, including when the constructor sets it.
        /// </summary>
        private void chkCloseOnSuccess_CheckedChanged( object sender, System.EventArgs e ) {
            UploaderPref.SetEntry( "CloseOnSuccess", chkCloseOnSuccess.Checked );
        }

        /// <summary>
        /// True only when UploadDone closed the form because close-on-success was checked.
        /// </summary>
        public bool CloseSelnoVan { 
            get { 
                return _CloseSelnoVan; 
            } 
        }
    }
}
