// Stand-in for GraphQL.Primitives' GraphQLResponse<T> (the package is not served): the data part of a GraphQL answer.
namespace GraphQL
{
    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
    }
}
