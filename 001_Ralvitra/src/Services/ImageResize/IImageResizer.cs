using System.Threading.Tasks;

namespace Ralvitra.Services.ImageResize
{
	/// <summary>
	/// Every method takes image bytes and returns the resized image bytes asynchronously.
	/// </summary>
	public interface IImageResizer
	{
		/// <summary>
		/// Resize an image
		/// </summary>
		/// <param name="imageData">Image data</param>
		/// <param name="width">New width</param>
		/// <param name="height">New height</param>
		/// <returns></returns>
		Task<byte[]> ResizeImage (byte[] imageData, float width, float height);

		/// <summary>
		/// Resize to a percentage
		/// </summary>
		/// <param name="imageData">Image data</param>
		/// <param name="percentage">Percentage to resize the image to.</param>
		/// <returns></returns>
		Task<byte[]> ResizeImage (byte[] imageData, double percentage);

		/// <summary>
		/// ResizeImageMaxWidth resizes an image to a maximum witdh.
		/// </summary>
		/// <param name="imageData">Image data.</param>
		/// <param name="width">Width.</param>
		/// <returns></returns>
		Task<byte[]> ResizeImageMaxWidth (byte[] imageData, float width);

		/// <summary>
		/// ResizeImageMaxHeight resizes an image to a maximum height.
		/// </summary>
		/// <param name="imageData">Image data.</param>
		/// <param name="height">Height.</param>
		/// <returns></returns>
		Task<byte[]> ResizeImageMaxHeight (byte[] imageData, float height);
	}
}
