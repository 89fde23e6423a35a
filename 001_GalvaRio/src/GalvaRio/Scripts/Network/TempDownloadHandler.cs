/*
 * Collects a response body in memory through DownloadHandlerScript callbacks. Each received chunk
 * is appended to a MemoryStream. GetText and GetData return UTF-8 text or a byte copy built from
 * that stream. When content completes, the finish callback runs and then the stream is disposed.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace GalvaRio.Network {
    /// <summary>
    /// 最大优势是考虑文件完整性时不需要先保存为文件。
    /// 缺点是在同一个当前线程内运行，如果文件较大可能会造成阻塞，大文件优先考虑DownloadHandlerFile类。
    /// </summary>
    public class TempDownloadHandler : DownloadHandlerScript {
        UnityAction finishCallback;
        MemoryStream memoryStream;

        public TempDownloadHandler(UnityAction finishedAction) {
            finishCallback = finishedAction;
            memoryStream = new MemoryStream(); // for now we dont allocate the memory. it will be allocated in ReceiveData().
        }
        protected override void CompleteContent() {
            base.CompleteContent();
            // The callback runs before disposal, so it can still read the buffered data.
            if(finishCallback != null) { finishCallback(); }
            memoryStream.Dispose();
        }
        protected override bool ReceiveData(byte[] data, int dataLength) {
            memoryStream.Write(data, 0, dataLength);
            // Copies the chunk into the stream before handing it to the base handler, whose result
            // is returned unchanged.
            return base.ReceiveData(data, dataLength);
        }
        protected override string GetText() {
            return System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
        }
        protected override byte[] GetData() {
            return memoryStream.ToArray();
        }
    }
}
