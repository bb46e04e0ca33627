#if !OFE_GL_ES
using OpenTK.Graphics.OpenGL;
#else
using OpenTK.Graphics;
#endif
using System;
using OpenTK;

namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// Prepares data for the graphics device and sends it where it needs to go.
	/// </summary>
	public static class DrawCycle
	{
		//Static public variables.

		/// <summary>
		/// When true, a draw cycle has begun.
		/// </summary>
		public static bool IsActive = false;

		/// <summary>
		/// When true, a 2d draw cycle has begun. When false, a 3d draw cycle has begun.
		/// </summary>
		public static bool Mode2d = false;

		/// <summary>
		/// Number of verticies each batch can contain.
		/// </summary>
		public const int BufferSize = 1024;

		/// <summary>
		/// Number of verticies that makes up a poly.
		/// </summary>
		public const int VertsPerPoly = 3;

		//OpenGL static data.

		internal static int glFrameBufferID;
		private static int glVertexArrayID;

		//Static private data
		private static Texture target;
		private static Vertex[] verts;
		private static short[] indices;
		private static int position;
		private static Matrix projection;
		private static Matrix view;

		//Static public properties
		private static Texture tex;
		private static ShaderProgram activeShader;
		private static Matrix world;

		//Static internal methods

		/// <summary>
		/// Initialize the draw cycle.
		/// </summary>
		internal static void Init()
		{
			Debug.Log("Initializing the Draw Cycle class...");

			//Create the Frame Buffer.
			try
			{
				if(Core.glWindow.glVersionMajor < 3)
					GL.Ext.GenFramebuffers(1, out glFrameBufferID);
				else
					GL.GenFramebuffers(1, out glFrameBufferID);
			}
			catch
			{
				throw new PlatformNotSupportedException("This system's OpenGL version is not supported. OpenGL version is " + Core.glWindow.glVersionString);
			}

			//Create the Vertex Array.
			GL.GenVertexArrays(1, out glVertexArrayID);
			GL.BindVertexArray(glVertexArrayID);

			//Allocate memory for the verticies and indices.
			verts = new Vertex[BufferSize];
			indices = new short[BufferSize];
			for(int i = 0; i < BufferSize; i++)
			{
				verts[i] = new Vertex();
			}

			Debug.LogSuccess("Draw Cycle class initialized.");
		}

		/// <summary>
		/// Destory the frame buffers.
		/// </summary>
		internal static void Shutdown()
		{
			if(Core.glWindow.glVersionMajor < 3)
				GL.Ext.DeleteFramebuffers(1, ref glFrameBufferID);
			else
				GL.DeleteFramebuffers(1, ref glFrameBufferID);

			Display.LogErrors();
		}

		/// <summary>
		/// Texture that is currently active.
		/// </summary>
		public static Texture Texture
		{
			get { return tex; }
			private set { tex = value; }
		}

		/// <summary>
		/// Shader that is currently active.
		/// </summary>
		public static ShaderProgram ActiveShader
		{
			get { return activeShader; }
			private set { activeShader = value; }
		}

		public static void SetShader(ShaderProgram shader)
		{
			if(!IsActive)
				throw new InvalidOperationException("Cannot set shaders until the draw cycle has begun.");

			if(ActiveShader != shader)
			{
				//Send the active batch before we change the shader.
				send();

				//Test for OGL errors before activating the shaders...
				Display.LogErrors();

				if(shader == null || !shader.IsLoaded || shader.HasErrors)
				{
					GL.UseProgram(0);
					ActiveShader = null;
				}
				else
				{
					GL.UseProgram(shader.glProgramID);
					ActiveShader = shader;
					ActiveShader.AssignValues();
				}

				if(ActiveShader != null && Display.LogErrors())
				{
					Debug.LogFailure("There was an error with one of the shaders programs! OFE has disabed that shader program.");
					ActiveShader.HasErrors = true;
					GL.UseProgram(0);
					ActiveShader = null;
				}
			}
		}

		//Static public methods

		/// <summary>
		/// Add a vertex to the cycle.
		/// </summary>
		/// <param name="vertex"></param>
		internal static void Add(Vertex vertex)
		{
			if(!IsActive)
				throw new InvalidOperationException("Cannot add vertices until the draw cycle has begun.");

			Core.VertCount++;

			//Send the filled vertices buffer.
			if(position % VertsPerPoly == 0 && position + VertsPerPoly >= verts.Length)
			{
				send();
			}

			verts[position].CopyFrom(vertex);
			verts[position].Position *= World;
			position++;
		}

		//Bigger faster better.
		internal static void Add(Vertex vert1, Vertex vert2, Vertex vert3)
		{
			Add(vert1);
			Add(vert2);
			Add(vert3);
		}

		/// <summary>
		/// Projection matrix for the draw cycle.
		/// </summary>
		public static Matrix Projection
		{
			get { return DrawCycle.projection; }
		}

		/// <summary>
		/// View Matrix for the drawcycle.
		/// </summary>
		public static Matrix View
		{
			get { return DrawCycle.view; }
		}

		/// <summary>
		/// World Matrix for the drawcycle.
		/// </summary>
		public static Matrix World
		{
			get { return world; }
			set { world = value; }
		}

		/// <summary>
		/// Start a 2D draw cycle.
		/// </summary>
		internal static void Start2d(OFE2D.Stage stage)
		{
			start();
			Mode2d = true;

			Display.LogErrors();

			//Fetch the render target...
			target = stage.Target;

			if(target != null && target.glIsMounted)
			{
				//Initialize the frame buffer.
				if(Core.glWindow.glVersionMajor < 3)
				{
					GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, glFrameBufferID);
					GL.Ext.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, stage.Target.glTextureID, 0);
				}
				else
				{
					GL.BindFramebuffer(FramebufferTarget.Framebuffer, glFrameBufferID);
					GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, stage.Target.glTextureID, 0);
				}

				//Check for errors.
				if(!glFramebufferIsOkay())
				{
					finish();
					return;
				}
			}
			else
			{
				// The stage is drawn to the screen, with the screen's viewport and projection.
				target = null;

				if(Core.glWindow.glVersionMajor < 3)
					GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
				else
					GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			}

			Display.LogErrors();

			//Create the view matrix.
			view = Matrix.Create2dTranslation(-stage.Camera.X, -stage.Camera.Y) * Matrix.Create2dScale(stage.Camera.Zoom) * Matrix.Create2dRotation(stage.Camera.Rotation) * Matrix.Create2dTranslation(stage.Origin.X, stage.Origin.Y);

			//Set the projection matrix.
			projection = Matrix.Identity;
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			if(target == null)
			{
				GL.Ortho(Display.Left, Display.Right, Display.Bottom, Display.Top, 0, 1.0001f);
				GL.Viewport(0, 0, Core.glWindow.ClientRectangle.Width, Core.glWindow.ClientRectangle.Height);
			}
			else
			{
				GL.Ortho(0, target.Width, 0, target.Height, 0, 1.0001f);
				GL.Viewport(0, 0, target.Width, target.Height);

				if(stage.BackgroundColor.HasValue)
				{
					GL.ClearColor(stage.BackgroundColor.Value.glColorFetcher);
					GL.Clear(ClearBufferMask.ColorBufferBit);
				}
			}

			Display.LogErrors();

			//Disable depth testing. (2D uses z-ordering instead)
			GL.Disable(EnableCap.DepthTest);
			Display.LogErrors();

			//Enable blending.
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			Display.LogErrors();

			//Set the matrixmode to modelview.
			GL.MatrixMode(MatrixMode.Modelview);
			Display.LogErrors();
		}

		/// <summary>
		/// End a 2D draw cycle.
		/// </summary>
		internal static void Finish2d()
		{
			finish();
		}

		/// <summary>
		/// Start a 3D draw cycle.
		/// </summary>
		internal static void Start3d()
		{
			start();

			//Depth buffer should be cleared whenever the 3d cycle is initialized.
			ClearDepthBuffer();
		}

		/// <summary>
		/// End a 3D draw cycle.
		/// </summary>
		internal static void Finish3d()
		{
			finish();
		}

		//Static private methods

		/// <summary>
		/// Indicate that it is ok to begin the draw cycle.
		/// </summary>
		private static void start()
		{
			if(IsActive)
				throw new InvalidOperationException("OFE attempted to start a draw cycle before the last one was completed.");

			IsActive = true;
			position = 0;
		}

		/// <summary>
		/// Signal the graphics device that the cycle is over and it is okay to send out the data.
		/// </summary>
		private static void finish()
		{
			if(!IsActive)
				throw new InvalidOperationException("OFE attempted to end a draw cycle before any draw cycle was initiated.");

			//Send the unsent vertices.
			send();

			//Close down the draw cycle.
			IsActive = false;
			Mode2d = false;
		}

		//Internal static methods

		/// <summary>
		/// Draw all the graphic groups to the screen.
		/// </summary>
		internal static void Draw()
		{
			Core.fpsCounter++;
			Core.fpsTimer += DateTime.Now.Ticks - Core.lastUpdate.Ticks;
			Core.lastUpdate = DateTime.Now;
			if(Core.fpsTimer >= TimeSpan.TicksPerSecond)
			{
				Core.fpsTimer = TimeSpan.Zero.Ticks;
				Core.fps = Core.fpsCounter;
				Core.fpsCounter = 0;
			}

			Core.DrawCalls = 0;
			Core.VertCount = 0;

			//Clear
			clearTo(Display.BackgroundColor);

			//Draw groups.
			GraphicGroup.DrawAll();

			Display.LogErrors();

			Core.glWindow.SwapBuffers();

			//Done.
			Display.LogErrors();
		}

		/// <summary>
		/// Clears the display depth buffer.
		/// </summary>
		internal static void ClearDepthBuffer()
		{
			GL.Clear(ClearBufferMask.DepthBufferBit);
			Display.LogErrors();
		}

		/// <summary>
		/// Clears the background to a new color.
		/// </summary>
		/// <param name="ClearColor">Color to clear to.</param>
		internal static void clearTo(Color ClearColor)
		{
			Display.LogErrors();
			GL.ClearColor(ClearColor.glColorFetcher);
			GL.Clear(ClearBufferMask.ColorBufferBit);
			Display.LogErrors();
		}

		/// <summary>
		/// Sets the texture to use for the upcoming drawcycle.
		/// </summary>
		/// <param name="texture"></param>
		public static void SetTexture(Texture texture)
		{
			if(texture != Texture)
			{
				//Send the current batch before we change the texture.
				send();

				//Change the texture.
				Texture = texture;
			}
		}
		
		/// <summary>
		/// Send all the contents of the buffer to the graphics device. Do not reset the buffer.
		/// </summary>
		private static void send()
		{
			if(!IsActive)
				throw new InvalidOperationException("OFE attempted to send the vertices buffer out to the graphics card before the draw cycle had begun.");

			//Anything there?
			if(position == 0)
				return;

			//Get the amount of polies to send.
			int poly = position / VertsPerPoly;

			//Clear GL's matrices.
			GL.LoadIdentity();

			//Controller manipulations.
			GL.Translate(0, 0, 0);
			Display.LogErrors();

			if(Texture == null || (Texture != null && Texture.IsLoaded && Texture.glIsMounted))
			{
				if(Texture == null)
				{
					GL.Disable(EnableCap.Texture2D);
					Display.LogErrors();
				}
				else
				{
					GL.Enable(EnableCap.Texture2D);

					GL.ActiveTexture(TextureUnit.Texture0);
					GL.BindTexture(TextureTarget.Texture2D, Texture.glTextureID);
					Display.LogErrors();

					switch(Texture.Smoothing)
					{
						case Texture.FilterMode.Linear:
						default:
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
							break;

						case Texture.FilterMode.Nearest:
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
							break;
					}

					Display.LogErrors();

					switch(Texture.Repeat)
					{
						case Texture.RepeatMode.Clamp:
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapR, (int)TextureWrapMode.Clamp);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Clamp);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Clamp);
							break;

						case Texture.RepeatMode.Mirror:
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapR, (int)TextureWrapMode.MirroredRepeat);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.MirroredRepeat);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.MirroredRepeat);
							break;

						case Texture.RepeatMode.Wrap:
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapR, (int)TextureWrapMode.Repeat);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
							GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);
							break;
					}

					Display.LogErrors();
				}

				//Move the drawcycle origin to the camera position.
				if(Mode2d)
				{
					GL.Translate(view.GetTranslation().X, view.GetTranslation().Y, view.GetTranslation().Z);
					GL.Rotate(view.GetRotation().Z, Vector3d.UnitZ);
					GL.Scale(view.GetScale().X, view.GetScale().Y, view.GetScale().Z);
				}
				else
				{
					GL.Translate(view.GetTranslation().X, view.GetTranslation().Z, view.GetTranslation().Y);
					GL.Rotate(view.GetRotation().X, Vector3d.UnitX);
					GL.Rotate(view.GetRotation().Y, Vector3d.UnitZ);
					GL.Rotate(view.GetRotation().Z, Vector3d.UnitY);
					GL.Scale(view.GetScale().X, view.GetScale().Y, view.GetScale().Z);
				}
				Display.LogErrors();
				

				//Record the emission
				Core.DrawCalls++;

				//Emit a batch of triangles.
				GL.Begin(PrimitiveType.Triangles);
				for(int i = 0; i < position; i++)
				{
					GL.Color4(verts[i].Color.R, verts[i].Color.G, verts[i].Color.B, verts[i].Color.A);

					if(Mode2d)
					{
						GL.TexCoord2(verts[i].TextureCoords.X, verts[i].TextureCoords.Y);
						GL.Vertex3(verts[i].X, verts[i].Y, -verts[i].Z);
					}
					else if(!Mode2d)
					{
						GL.TexCoord2(verts[i].TextureCoords.X, verts[i].TextureCoords.Y);
						GL.Vertex3(verts[i].X, verts[i].Z, verts[i].Y);
					}
				}
				GL.End();
				Display.LogErrors();
			}

			//Reset the buffer.
			position = 0;
		}

		/// <summary>
		/// Tests if the given vector is on onscreen.
		/// </summary>
		/// <param name="vector">Vector to test.</param>
		/// <returns>Returns true when the vector is onscreen.</returns>
		public static bool IsOnScreen(Vector vector)
		{
			vector *= World * View * Projection;

			if(vector.X < Display.Left || vector.X > Display.Right || vector.Y < Display.Top || vector.Y > Display.Bottom)
			{
				return false;
			}

			return true;
		}

		private static bool glFramebufferIsOkay()
		{
			FramebufferErrorCode fboStatus = (FramebufferErrorCode)0;
			if(Core.glWindow.glVersionMajor < 3)
				fboStatus = GL.Ext.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
			else
				fboStatus = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);

			if(fboStatus == FramebufferErrorCode.FramebufferCompleteExt || fboStatus == FramebufferErrorCode.FramebufferComplete)
			{
				return true;
			}

			Debug.LogFailure("OpenGL framebuffer error: " + fboStatus.ToString() + "!");
			return false;
		}
	}
}
