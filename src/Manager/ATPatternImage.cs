/*
 * Holds a bitmap and a pixel size in a form the serializers can store, by keeping the image as a
 * Base64 string of PNG bytes instead of a BitmapSource. The PatternImage setter encodes through
 * ImageToBase64 and the getter decodes through Base64ToImage, so every read builds a new
 * BitmapSource from the stored string. Both setters raise PropertyChanged with the property name
 * so bound UI can refresh.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Rendario.Applications.Perseus.Base.Types;
using System;
using System.Windows.Media.Imaging;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    [Serializable]
    [DataContract (IsReference=true, Namespace = "http://schemas.datacontract.org/2004/07/Rendario.Applications.Perseus.Plugin.ArrayTomo.Manager")]
    public class ATPatternImage : INotifyPropertyChanged
    {
        #region Serialized data members

        /// <summary>
        /// Base64 text of PNG-encoded bytes; null or empty means no image, which the getter reports
        /// as null.
        /// </summary>
        [DataMember]
        private string patternImageData;

        [DataMember]
        private Length patternImagePixelSize;

        #endregion

        #region Public methods

        public BitmapSource PatternImage
        {
            get
            {
                if (string.IsNullOrEmpty(patternImageData))
                {
                    return null;
                }

                // Decodes on each access, so two reads return two separate BitmapSource objects
                // built from the same bytes.
                return Base64ToImage(patternImageData);
            }

            set
            {
                if(value == null)
                {
                    this.patternImageData = null;
                    OnPropertyChanged("PatternImage");
                    return;
                }

                this.patternImageData = ImageToBase64(value);
                OnPropertyChanged("PatternImage");
            }
        }

        public Length PatternImagePixelSize
        {
            get
            {
                return this.patternImagePixelSize;
            }

            set
            {
                this.patternImagePixelSize = value;
                OnPropertyChanged("PatternImagePixelSize");
            }
        }

        /// <summary>
        /// Goes through the property setters, so the image is PNG-encoded here and a null image
        /// leaves the stored data null.
        /// </summary>
        public ATPatternImage(BitmapSource patternImage, Length pixelSize)
        {
            this.PatternImage = patternImage;
            this.PatternImagePixelSize = pixelSize;
        }

        #endregion

        #region Working methods

        private string ImageToBase64(BitmapSource bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            // PNG is a lossless format, so the stored string does not lose detail through
            // compression.
            var encoder = new PngBitmapEncoder();
            var output = BitmapFrame.Create(bitmap);
            encoder.Frames.Add(output);

            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private BitmapSource Base64ToImage(string base64)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
            {
                // OnLoad reads the whole image into memory during Create, which lets the using
                // block dispose the stream before the bitmap is used.
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method that notifies user interface when property was changed.
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
