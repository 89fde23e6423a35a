using PanoramaVideoDemo.Service.PublishPlatfom;
using UnityEngine;

namespace PanoramaVideoDemo.Service
{
    /// <summary>
    /// 從 AppManager 封裝的服務：
    /// Publisher Platform 產品某些限定商品，使用的一些特別的 API/SDK。
    /// 例如 minority report 的認證功能，若 allow initiative call http api 功能不會被 reject 的某些平台產品，則需要使用 API。
    /// </summary>
    public static class PublisherPlatformService
    {
        /// <summary>
        /// The platform is fixed once, at static initialization, to Google Play with the base API.
        /// Any other target needs a change here.
        /// </summary>
        static PublisherPlatformService()
        {
            // 在此選定採用或使用的 Publisher Platform 
            publishType = PublishPlatformType.GooglePlayStore;
            publishApi = new PublishPlatformAPIBase();
        }

        /// <summary>
        /// The private setters mean only the static constructor assigns these values.
        /// </summary>
        public static PublishPlatformType publishType { get; private set; }
        public static PublishPlatformAPIBase publishApi { get; private set; }
    }
}
