/*
 * Part of the example: a small vault with the organisation structure, types, objects, files and
 * tasks that a conversion walks through. The files are written to the given folder, but for
 * one, which is left missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.AppPlugin;

namespace Example
{
    public static class SampleVault
    {
        public static Vault Create(string filesFolder)
        {
            Directory.CreateDirectory(filesFolder);
            string FileOf(string name, string text)
            {
                var path = Path.Combine(filesFolder, name);
                File.WriteAllText(path, text);
                return path;
            }

            var vault = new Vault();
            vault.Users.Add(new VaultUser { Id = 1, Login = "ivanov", FullName = "Иванов И.И.", IsAdmin = true });
            vault.Users.Add(new VaultUser { Id = 2, Login = "petrov", FullName = "Петров П.П." });

            vault.Roles.Add(new VaultRole { Id = 100, Type = 3, Name = "ООО Проект", Parent = 0 });
            vault.Roles.Add(new VaultRole { Id = 101, Type = 2, Name = "Отдел проектирования", Parent = 100 });
            vault.Roles.Add(new VaultRole { Id = 102, Type = 1, Name = "Главный инженер", Parent = 101 });
            vault.Roles.Add(new VaultRole { Id = 103, Type = 1, Name = "Инженер", Parent = 101 });
            vault.Roles.Add(new VaultRole { Id = 104, Type = 0, Name = "ivanov", Parent = 102 });
            vault.Roles.Add(new VaultRole { Id = 105, Type = 0, Name = "petrov", Parent = 103 });

            vault.Types.Add(new VaultType { Id = 1, Name = "#Проектная папка", ChildTypes = { 1, 2, 3 } });
            vault.Types.Add(new VaultType { Id = 2, Name = "#Файл" });
            vault.Types.Add(new VaultType
            {
                Id = 3, Name = "Документ", KeyAttribute = "Обозначение", IsDocument = true, IsMountable = true, ChildTypes = { 3 },
                Attributes =
                {
                    new VaultAttribute { Name = "Обозначение" },
                    new VaultAttribute { Name = "Листов", AttrType = 1 },
                    new VaultAttribute { Name = "Дата выпуска", AttrType = 3 },
                    new VaultAttribute { Name = "Марка", ReferenceKind = "List", Values = { "АР", "КР" } },
                    new VaultAttribute { Name = "Заказчик", ReferenceKind = "Object", ReferenceType = "Организация" }
                }
            });
            vault.Types.Add(new VaultType { Id = 4, Name = "Организация", KeyAttribute = "Название", Attributes = { new VaultAttribute { Name = "Название" } } });
            vault.Types.Add(new VaultType { Id = 5, Name = "Проект", KeyAttribute = "Шифр", ChildTypes = { 1, 3, 4 }, Attributes = { new VaultAttribute { Name = "Шифр" } } });
            vault.States.Add(new VaultState { Id = 1, Name = "В работе" });
            vault.States.Add(new VaultState { Id = 2, Name = "Утвержден" });

            var created = new DateTime(2019, 3, 4, 10, 0, 0);
            vault.Objects.Add(new VaultObject { VersionId = 10, TypeId = 5, Product = "П-01", Creator = "ivanov", Created = created, Links = { 11, 13, 15 } });
            vault.Objects.Add(new VaultObject
            {
                VersionId = 11, TypeId = 1, Product = "{11}Чертежи", Creator = "ivanov", Created = created, Links = { 12, 13 },
                Access = { new VaultAccess { RoleId = 103, Level = 2 }, new VaultAccess { Login = "ivanov", Level = 3 } }
            });
            vault.Objects.Add(new VaultObject
            {
                VersionId = 12, TypeId = 2, Product = "{12}План.dwg", Creator = "petrov", Created = created,
                History =
                {
                    new VaultHistory { Number = 1, Created = created, Creator = "petrov", Reason = "Первая версия", Files = { new VaultFile { Name = "План.dwg", Path = FileOf("plan1.dwg", "plan v1") } } },
                    new VaultHistory
                    {
                        Number = 2, Created = created.AddDays(3), Creator = "ivanov", Reason = "Исправления",
                        Files =
                        {
                            new VaultFile { Name = "План.dwg", Path = FileOf("plan2.dwg", "plan v2") },
                            new VaultFile { Name = "Замечания.xml", Path = FileOf("notes.xml", "<notes/>"), IsAnnotation = true },
                            new VaultFile { Name = "Спецификация.pdf", Path = Path.Combine(filesFolder, "missing.pdf") }
                        }
                    }
                }
            });
            vault.Objects.Add(new VaultObject
            {
                VersionId = 13, TypeId = 3, Product = "П-01-АР", StateId = 2, Creator = "petrov", Created = created, Attachments = { 14 },
                Values = new Dictionary<string, string> { { "Листов", "12" }, { "Дата выпуска", "2019-03-04" }, { "Марка", "АР" } },
                History = { new VaultHistory { Number = 1, Created = created, Creator = "petrov", Reason = "Выпуск", Files = { new VaultFile { Name = "П-01-АР.pdf", Path = FileOf("ar.pdf", "ar") } } } }
            });
            vault.Objects.Add(new VaultObject { VersionId = 14, TypeId = 3, Product = "П-01-АР.ПЗ", StateId = 1, Creator = "petrov", Created = created });
            vault.Objects.Add(new VaultObject { VersionId = 15, TypeId = 4, Product = "ООО Заказчик", Creator = "ivanov", Created = created });
            vault.Projects.Add(10);

            vault.Tasks.Add(new VaultTask
            {
                ListOwnerId = 1, RouteId = 500, RouteName = "{02}Выпуск документации", Task = "Проверить чертежи", Owner = "ivanov", Executor = "petrov",
                Created = created, Deadline = created.AddDays(7), State = 1, WfState = 3, Start = created.AddDays(1), OperationId = 9001, Attachments = { 13 }
            });
            vault.Tasks.Add(new VaultTask
            {
                ListOwnerId = 1, RouteId = 501, RouteName = "{03}Согласование", Task = "Согласовать раздел АР", Owner = "ivanov", Executor = "petrov",
                Created = created.AddMonths(1), Deadline = created.AddMonths(1).AddDays(5), State = 4, WfState = 3,
                Start = created.AddMonths(1), Stop = created.AddMonths(1).AddDays(2), OperationId = 9002
            });
            vault.Messages.Add(new VaultMessage { RouteId = 500, Subject = "Вопрос", Author = "petrov", Body = "Какой масштаб?", Sent = created.AddDays(2) });
            vault.Messages.Add(new VaultMessage { RouteId = 500, Subject = "Ответ", Author = "ivanov", Body = "1:100", Sent = created.AddDays(2).AddHours(1) });
            vault.Messages.Add(new VaultMessage { RouteId = 500, Subject = "ЛОЦМАН WorkFlow - задание выдано", Author = "ivanov", Body = "", Sent = created });
            return vault;
        }
    }
}
