using OpenTK.Graphics.OpenGL;

namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A GLSL program made from vertex and fragment source. Make it on the window's thread (in a
	/// state's Update), where it is compiled and linked at once.
	/// </summary>
	public class ShaderProgram
	{
		/// <summary>
		/// True once the program is linked.
		/// </summary>
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// True when the program did not compile or link, or failed when used. The draw cycle then
		/// draws without it.
		/// </summary>
		public bool HasErrors { get; set; }

		/// <summary>
		/// OpenGL's name for the program.
		/// </summary>
		public int glProgramID { get; private set; }

		/// <summary>
		/// Compile and link a program from GLSL source.
		/// </summary>
		/// <param name="vertexSource">Source of the vertex shader.</param>
		/// <param name="fragmentSource">Source of the fragment shader.</param>
		public ShaderProgram(string vertexSource, string fragmentSource)
		{
			glProgramID = GL.CreateProgram();
			int vertexShader = compile(ShaderType.VertexShader, vertexSource);
			int fragmentShader = compile(ShaderType.FragmentShader, fragmentSource);

			if(!HasErrors)
			{
				GL.AttachShader(glProgramID, vertexShader);
				GL.AttachShader(glProgramID, fragmentShader);
				GL.LinkProgram(glProgramID);

				int status;
				GL.GetProgram(glProgramID, GetProgramParameterName.LinkStatus, out status);
				if(status == 0)
				{
					Debug.LogFailure("A shader program did not link: " + GL.GetProgramInfoLog(glProgramID));
					HasErrors = true;
				}
				else
					IsLoaded = true;
			}

			// The shaders are freed once the program no longer holds them.
			GL.DeleteShader(vertexShader);
			GL.DeleteShader(fragmentShader);
		}

		/// <summary>
		/// Hand the program the values it reads. The draw cycle's vertices, colors, texture
		/// coordinates and matrices reach it through GLSL's built-in inputs, and its texture is on
		/// unit 0, where a sampler points unless set otherwise, so there is nothing more to hand.
		/// </summary>
		public void AssignValues()
		{
		}

		private int compile(ShaderType type, string source)
		{
			int shader = GL.CreateShader(type);
			GL.ShaderSource(shader, source);
			GL.CompileShader(shader);

			int status;
			GL.GetShader(shader, ShaderParameter.CompileStatus, out status);
			if(status == 0)
			{
				Debug.LogFailure("A " + type + " did not compile: " + GL.GetShaderInfoLog(shader));
				HasErrors = true;
			}

			return shader;
		}
	}
}
