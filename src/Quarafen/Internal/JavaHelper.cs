using System;
using UnityEngine;

namespace Quarafen.Internal {
    public class JavaHelper {

        public static void SetMediaSource(AndroidJavaObject context, AndroidJavaObject mediaPlayer, string mediaPath) {

            // The path is wrapped once as a Java String so the same object can go to Uri.parse,
            // File and setDataSource.
            AndroidJavaObject fileToLoad = new AndroidJavaObject("java.lang.String",mediaPath);

            if (mediaPath.StartsWith("content://")) {
                try {
                    AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                    AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("parse", fileToLoad);
                    fileToLoad = getMediaPathFromContentUri(context, uri);
                }
                catch (Exception e) {
                    QuarafenLogger.LogError(string.Format ("[JavaHelper] Error Setting Uri from Content Path :{0}", e.Message));
                }
            }

            try {
                AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION");
                AndroidJavaClass versionCodes = new AndroidJavaClass("android.os.Build$VERSION_CODES");
                int sdkInt = version.GetStatic<int>("SDK_INT");
                int honeycomb = versionCodes.GetStatic<int>("HONEYCOMB");

                // Below HONEYCOMB the plain path setter is tried first, and its failure falls back
                // to the Uri setter. An exception from that fallback escapes the inner catch and
                // reaches the outer one.
                if (sdkInt < honeycomb) {
                    try {
                        setMediaPlayerDataSourcePreHoneyComb(mediaPlayer, fileToLoad);
                    }
                    catch (Exception e) {
                        QuarafenLogger.LogError(string.Format ("Error setting media source:{0}",e.Message));
                        setMediaPlayerDataSourcePostHoneyComb(context, mediaPlayer, fileToLoad);
                    }
                } 
                else {
                    setMediaPlayerDataSourcePostHoneyComb(context, mediaPlayer, fileToLoad);
                }
            }
            catch (Exception dataSourceError) {
                // Reached when the SDK lookup or any Uri-based setter throws; the file-descriptor
                // setter is the final attempt.
                QuarafenLogger.LogError("[JavaHelper] Error 2: " + dataSourceError);
                try {
                    setMediaPlayerDataSourceUsingFileDescriptor(mediaPlayer, fileToLoad);
                }
                catch (Exception fileDescriptorError) {
                    QuarafenLogger.LogError("[JavaHelper] Error 3: " + fileDescriptorError);
                }
            }
        }

        private static void setMediaPlayerDataSourcePreHoneyComb(AndroidJavaObject mediaPlayer, AndroidJavaObject filePath) {
            // reset returns the player to its Idle state, which MediaPlayer requires before
            // setDataSource.
            mediaPlayer.Call("reset");
            mediaPlayer.Call("setDataSource", filePath);
        }

        private static void setMediaPlayerDataSourcePostHoneyComb(AndroidJavaObject context, AndroidJavaObject mediaPlayer, AndroidJavaObject filePath) {
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            // The string is escaped with Uri.encode before Uri.parse, and the Uri overload of
            // setDataSource resolves it through the given Context.
            AndroidJavaObject encoded = uriClass.CallStatic<AndroidJavaObject>("encode", filePath);
            AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("parse", encoded);
            mediaPlayer.Call("reset");
            mediaPlayer.Call("setDataSource", context, uri);
        }

        private static void setMediaPlayerDataSourceUsingFileDescriptor(AndroidJavaObject mediaPlayer, AndroidJavaObject filePath) {
            // The file is opened in this process and its descriptor is handed to the player, so
            // this needs read access to a real file path rather than a Uri.
            AndroidJavaObject jo = new AndroidJavaObject("java.io.File", filePath);
            AndroidJavaObject fis = new AndroidJavaObject("java.io.FileInputStream", jo);
            AndroidJavaObject fd = fis.Call<AndroidJavaObject>("getFD");
            mediaPlayer.Call("reset");
            mediaPlayer.Call("setDataSource", fd);
            fis.Call("close");
        }

        private static AndroidJavaObject getMediaPathFromContentUri(AndroidJavaObject context, AndroidJavaObject contentUri) {
            AndroidJavaClass arrayClass = new AndroidJavaClass("java.lang.reflect.Array");
            AndroidJavaClass stringClass = new AndroidJavaClass("java.lang.String");
            // A one-element Java String[] is built by reflection to serve as the query projection,
            // holding only the MediaStore video DATA column name.
            AndroidJavaObject arrayObj = arrayClass.CallStatic<AndroidJavaObject>("newInstance", stringClass, 1);
            AndroidJavaClass jcMediaStore = new AndroidJavaClass("android.provider.MediaStore$Video$Media");
            AndroidJavaObject dataValue = jcMediaStore.GetStatic<AndroidJavaObject>("DATA");
            arrayClass.CallStatic("set", arrayObj, 0, dataValue);

            AndroidJavaObject resolver = context.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaObject cursor = resolver.Call<AndroidJavaObject>("query", contentUri, arrayObj, null, null, null);
            // Only the first row is read. With an empty result, moveToFirst leaves the cursor
            // before any row, getString throws, and the catch in SetMediaSource logs it.
            cursor.Call("moveToFirst");

            int columnIndex = cursor.Call<int>("getColumnIndexOrThrow", dataValue);
            AndroidJavaObject colValue = cursor.Call<AndroidJavaObject>("getString", columnIndex);
            cursor.Call("close");

            return colValue;
        }
    }
}
