using System;

namespace HighGL {
  /// <summary>
  /// An axis-aligned box centred on (x, y, z) with the given edge lengths, as the 8 corners and
  /// 12 triangles that DrawElements(Triangles, 36, UnsignedByte) draws. The triangles wind
  /// counter-clockwise seen from outside, so back-face culling keeps the faces towards the camera.
  /// </summary>
  public class Box {
    public float[] Vertices { get; private set; }
    public byte[] Indices { get; private set; }

    public Box(float x, float y, float z, float width, float height, float depth) {
      float w = width / 2, h = height / 2, d = depth / 2;

      // Corner i lies on the +x side when bit 0 is set, +y for bit 1 and +z for bit 2.
      this.Vertices = new float[8 * 4];
      for (int i = 0; i < 8; i++) {
        this.Vertices[i * 4 + 0] = x + ((i & 1) != 0 ? w : -w);
        this.Vertices[i * 4 + 1] = y + ((i & 2) != 0 ? h : -h);
        this.Vertices[i * 4 + 2] = z + ((i & 4) != 0 ? d : -d);
        this.Vertices[i * 4 + 3] = 1;
      }

      this.Indices = new byte[] {
        0, 2, 3, 0, 3, 1, // -z
        4, 5, 7, 4, 7, 6, // +z
        0, 4, 6, 0, 6, 2, // -x
        1, 3, 7, 1, 7, 5, // +x
        0, 1, 5, 0, 5, 4, // -y
        2, 6, 7, 2, 7, 3, // +y
      };
    }
  }
}
