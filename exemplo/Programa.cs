using System;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.plataforma;
using br.ixvanor.produto.plataforma.Dados;
using br.ixvanor.produto.survey.aplicacao.Installers;
using br.ixvanor.produto.survey.dominio.Servicos;
using br.ixvanor.produto.survey.infra.Installers;
using Castle.Windsor;

namespace br.ixvanor.produto.survey.exemplo
{
    public static class Programa
    {
        public static void Main()
        {
            using (var container = new WindsorContainer())
            {
                container.Install(new InstaladorPlataforma(), new InfraSurveyInstaller(), new AplicacaoSurveyInstaller());

                var banco = container.Resolve<BancoDeDados>();
                var portugues = new Idioma { Sigla = "pt-BR", Nome = "Português" };
                var administrador = new Usuario { Nome = "Administrador", Email = "admin@empresa.com", IdEmpresa = 1 };
                banco.Adicionar(portugues);
                banco.Adicionar(administrador);
                container.Resolve<IUnidadeDeTrabalho>().Salvar();

                var categoriasDeQuestao = container.Resolve<IServicoQuestaoCategoria>();
                categoriasDeQuestao.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Segurança do trabalho", IdIdioma = portugues.Id }, administrador.Id);
                categoriasDeQuestao.CadastrarAlterarQuestaoCategoria(new QuestaoCategoriaDTO { Nome = "Atendimento", IdIdioma = portugues.Id }, administrador.Id);
                var categoriasDeAvaliacao = container.Resolve<IServicoAvaliacaoPesquisaCategoria>();
                categoriasDeAvaliacao.CadastrarAlterarAvaliacaoPesquisaCategoria(new AvaliacaoPesquisaCategoriaDTO { Nome = "Integração", IdIdioma = portugues.Id }, administrador.Id);

                var questoes = categoriasDeQuestao.ObterPorFiltrosComPaginacao(null, 1, 10, out var totalDeQuestoes);
                Console.WriteLine($"Categorias de questão ({totalDeQuestoes}): {string.Join(", ", questoes.Select(x => $"{x.Id} {x.Traducoes.First().Nome}"))}");
                var avaliacoes = categoriasDeAvaliacao.ObterPorFiltrosComPaginacao(null, 1, 10, out var totalDeAvaliacoes);
                Console.WriteLine($"Categorias de avaliação ({totalDeAvaliacoes}): {string.Join(", ", avaliacoes.Select(x => $"{x.Id} {x.Traducoes.First().Nome}"))}");
            }
        }
    }
}
