/*
 * One uploaded part of a multipart upload, given by its ETag and index, which defaults to zero.
 */
namespace GarmeDor.models.inputs {
    public class RmpMultipartPartInput {
        public string e_tag;
        public int index;
        public RmpMultipartPartInput(string eTag, int index = 0) {
            this.e_tag = eTag;
            this.index = index;
        }
    }
}
