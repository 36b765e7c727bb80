namespace FenreTor.AppService.RestServices.Elrapp
{
    public enum R11ClosureStatus
	{
        /// <summary>
        /// Y, N and S record whether the area is fully, not, or partly available.
        /// </summary>
        Y, //Statens vegvesen har rådighet over arealet/lageret i enhetskontraktens opphørsføringsvindu.
        N, //Statens vegvesen har ikke rådighet.
        S, //Statens vegvesen har rådighet over en del av arealet.
    }
}
