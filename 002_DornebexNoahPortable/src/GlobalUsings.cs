// The service has a contract named Task (NoahWebService.Task); where a file imports both namespaces, Task is the framework's.
global using Task = System.Threading.Tasks.Task;
