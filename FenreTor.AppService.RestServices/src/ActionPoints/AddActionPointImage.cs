/*
 * Request and response shapes for attaching an image to an action point; the response adds no
 * fields beyond the base response.
 */
using System;

namespace FenreTor.AppService.RestServices.ActionPoints
{
    public class AddActionPointImageRequest : Request    
    {
        public int InternalId { get; set; }
        public int ActionPointId { get; set; }
        public ActionPointImageType ImageType { get; set; }
        /// <summary>
        /// Nullable, so a request may leave the image's Guid unset.
        /// </summary>
        public Guid? Uid { get; set; }
        public string LocalCachePath { get; set; }
    }

    public class AddActionPointImageResponse : AppServiceResponse
    {        
        
    }
}
