/*
 * Keeps one lazily created video control for the P2P type behind a lock, so concurrent callers
 * share one object until Reset clears it and the next request builds a new one.
 */
using System;
using System.Windows;

namespace Framework
{
    internal class VideoUserControlFactory
    {
        private static VideoUserControl videoControl = null;
        public enum VideoUserControType { P2P, AAC };
        private static System.Object access = new Object();
        
        /// <summary>
        /// Allow for another instance to be returned
        /// </summary>
        public static void Reset() 
        {
            lock (access)
            {
                videoControl = null;
            }
        }

        /// <summary>
        /// Returns true only when this call created the control, so the caller knows to set it up.
        /// An existing control is handed back with false. For AAC the ref argument is left as
        /// passed and false is returned.
        /// </summary>
        public static bool GetVideoUserControl(VideoUserControType type,
                                               ref VideoUserControl videoUserControl,
                                               ILanguageManager languageManager,
                                               IConfigurationDataManager configurationDataManager) 
        {
            bool ret = false;
            lock(access)
            {
                if(type.Equals(VideoUserControType.P2P))
                {
                    if (videoControl == null)
                    {
                        videoControl = new VideoUserControl(
                            languageManager, configurationDataManager);
                        ret = true;
                    }
                    videoUserControl = videoControl;
                }
            }
          
            return ret;
        }
    }
}
