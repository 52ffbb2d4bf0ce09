namespace CaldeRia
{
    /// <summary>
    /// a container for the captcha input
    /// </summary>
    public class CaptchaInput
    {
        /// <summary>
        /// the integer cookie that is returned by the requestInput event within the form data
        /// </summary>
        public int _cookie;

        /// <summary>
        /// the image source url
        /// </summary>
        public string _imageUrl;

        /// <summary>
        /// the image refresh url
        /// </summary>
        public string _imageRefreshUrl;

        /// <summary>
        /// the text source url
        /// </summary>
        public string _textUrl;

        /// <summary>
        /// the refresh text url
        /// </summary>
        public string _textRefreshUrl;
    }

    /// <summary>
    /// a container for the captcha response
    /// </summary>
    public class CaptchaResponse
    {
        /// <summary>
        /// the integer cookie
        /// </summary>
        public int _cookie;

        /// <summary>
        /// the value of the response (for an image, the string representation of the image)
        /// </summary>
        public string _answerValue;

        /// <summary>
        /// the type of captcha submitted (textBox, Postback, etc.)
        /// </summary>
        public Bal.CaptchaTypes _answerType;
    }

    /// <summary>
    /// a container for a BMS response
    /// </summary>
    public class BmsResponse
    {
        /// <summary>
        /// attached cookie
        /// </summary>
        public int _cookie;

        /// <summary>
        /// url of the response
        /// </summary>
        public string _url;

        /// <summary>
        /// post data for the response
        /// </summary>
        public string _postData;
    }
}
