using System;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable] // Making this model serializable is a way around some other problem.
    public class ElrappListItemModel
    {
        /// <summary>
        /// Nullable, so an entry can exist with a value but no id.
        /// </summary>
        public int? Id { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// A public parameterless constructor is kept for serializers.
        /// </summary>
        public ElrappListItemModel()
        {
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
