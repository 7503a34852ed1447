/*
 * Shares a screenshot of the current activity through the Android send sheet. ShareMessage draws
 * the activity's decor view into a bitmap and writes it as a PNG to a "screenshot" folder under
 * the app's external files directory. It then inserts that file into MediaStore and starts an
 * ACTION_SEND intent with the returned URI. It is exposed to shared code through the Xamarin.Forms
 * dependency service as IShareManager.
 */
using RaldeVik.Shared.Interface;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(RaldeVik.Teacher.Droid.ShareMangerRenderer))]
namespace RaldeVik.Teacher.Droid
{
    public class ShareMangerRenderer : IShareManager
    {
        private IShareManager _shareManager;
        /// <summary>
        /// The ShareManager property only stores whatever value is assigned; this class never reads
        /// it.
        /// </summary>
        IShareManager IShareManager.ShareManager { get => _shareManager; set => _shareManager = value; }

        public bool ShareMessage(string fileName)
        {
            //准备 分享的Intent

            var pictureFolder = Android.App.Application.Context.GetExternalFilesDir("resources");
            // When the "resources" folder is not available, the root of the app's external files
            // directory is used instead.
            if (pictureFolder == null)
            {
                pictureFolder = Android.App.Application.Context.GetExternalFilesDir(null);
            }
            var screenshotsPath = System.IO.Path.Combine(pictureFolder.Path, "screenshot");
            if (!System.IO.Directory.Exists(screenshotsPath))
            {
                System.IO.Directory.CreateDirectory(screenshotsPath);
            }
            // fileName is used as given, so repeated shares with the same name write to the same
            // path.
            screenshotsPath = System.IO.Path.Combine(screenshotsPath, fileName);
            //截取当前Activity的截图，得到Bitmap对象
            Android.Views.View view = Xamarin.Essentials.Platform.CurrentActivity.Window.DecorView;
            // The bitmap matches the decor view's current pixel size, and Draw paints the whole
            // window into it through the canvas.
            Bitmap bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            view.Draw(canvas);
            // A file left from an earlier share with the same name is deleted before the new one
            // is written.
            if (File.Exists(screenshotsPath))
            {
                File.Delete(screenshotsPath);
            }
            FileStream stream = new FileStream(screenshotsPath, FileMode.Create);
            //为图片缩放比例
            Matrix matrix = new Matrix();
            // A scale of 1 by 1 makes the copy the same size as the screenshot.
            matrix.PostScale(1, 1);
            Bitmap copy = Bitmap.CreateBitmap(bitmap, 0, 0, view.Width, view.Height, matrix, true);
            // PNG is lossless, so the quality value of 100 has no effect on the output.
            copy.Compress(Bitmap.CompressFormat.Png, 100, stream);
            stream.Close();
            //用uri 保存图片名
            String uri = InsertImageToSystem(Android.App.Application.Context, screenshotsPath);

            //开始 打开手机分享界面
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            // The read and write grant flags let the receiving app open the image URI.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.NewTask);
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse(uri));
            intent.SetType("image/*");
            // Started from the application context, so it runs as a new task.
            Android.App.Application.Context.StartActivity(intent);
            // Returns true whenever the method runs to the end.
            return true;

        }
        //将本地图片文件转换成可分享的uri文件名
        private static String InsertImageToSystem(Context context, String imagePath)
        {
            // Starts empty and stays empty when the insert throws FileNotFoundException; otherwise
            // it holds the content URI string that MediaStore returns.
            String url = "";
            try
            {
                url = MediaStore.Images.Media.InsertImage(
                        context.ContentResolver, imagePath, "Share", "分享");
            }
            catch (FileNotFoundException)
            {
            }
           return url;
        }
    }
}
