// Stands in for Spine (spine-csharp): Skeleton keeps its skin and the attachments set on its slots.
using System.Collections.Generic;

namespace Spine
{
    public class Skeleton
    {
        private string m_skin;
        private readonly Dictionary<string, string> m_attachments = new Dictionary<string, string>();

        public void SetSkin(string skinName)
        {
            m_skin = skinName;
        }

        /// <summary>Back to the setup pose: slots show their setup attachments again.</summary>
        public void SetToSetupPose()
        {
            m_attachments.Clear();
        }

        public void SetAttachment(string slotName, string attachmentName)
        {
            m_attachments[slotName] = attachmentName;
        }
    }
}
